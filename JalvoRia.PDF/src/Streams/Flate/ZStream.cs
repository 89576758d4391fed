/*
 * Gives a zlib-style deflate interface over the SharpZipLib Deflater. Call deflateInit once, then
 * set next_in/avail_in and next_out/avail_out and call deflate repeatedly. Each call takes all the
 * input and flushes or finishes the compressor. It drains the compressor's output into m_Pending
 * and copies what fits to next_out. The rest, tracked by m_PendingPos, waits for later calls.
 */
using System;
using System.IO;

using ICSharpCode.SharpZipLib.Zip.Compression;

namespace JalvoRia.PDF.Streams.Flate
{
	/// <summary>
	/// zlib の定数
	/// </summary>
	internal static class JZlib
	{
		public const int Z_DEFAULT_COMPRESSION = -1;
		public const int Z_OK = 0;
		public const int Z_STREAM_END = 1;
		public const int Z_FULL_FLUSH = 3;
		public const int Z_FINISH = 4;
	}

	/// <summary>
	/// JZlib の ZStream と同じ形の圧縮ストリーム。中身は SharpZipLib の Deflater(zlib 形式)です。
	/// deflate を呼ぶたびに渡された入力を全部圧縮してフラッシュし、出力しきれない分は次の呼び出しまで持ちます。
	/// </summary>
	internal class ZStream
	{
		public sbyte[] next_in;
		public int next_in_index;
		public int avail_in;
		public long total_in;

		public sbyte[] next_out;
		public int next_out_index;
		public int avail_out;
		public long total_out;

		private Deflater m_Deflater;

		private MemoryStream m_Pending = new MemoryStream();

		private int m_PendingPos;

		public int deflateInit(int level)
		{
			// A negative level takes the Deflater default; false keeps the zlib header and
			// Adler-32 trailer.
			m_Deflater = new Deflater(level < 0 ? Deflater.DEFAULT_COMPRESSION : level, false);
			return JZlib.Z_OK;
		}

		public int deflate(int flush)
		{
			if (avail_in > 0)
			{
				byte[] input = new byte[avail_in];
				Buffer.BlockCopy(next_in, next_in_index, input, 0, avail_in);
				m_Deflater.SetInput(input);
				next_in_index += avail_in;
				total_in += avail_in;
				avail_in = 0;
			}
			if (flush == JZlib.Z_FINISH)
				m_Deflater.Finish();
			else
				m_Deflater.Flush();

			byte[] buf = new byte[4096];
			while (true)
			{
				int n = m_Deflater.Deflate(buf);
				if (n <= 0)
					break;
				m_Pending.Write(buf, 0, n);
			}

			// Z_FINISH では残りを全部出したいので、出力先の空きを全部使う
			int space = flush == JZlib.Z_FINISH ? next_out.Length - next_out_index : avail_out;
			// For example, with 10000 bytes pending and 4096 free, 4096 are copied and 5904 are
			// left for the next call.
			int count = Math.Min(space, (int)m_Pending.Length - m_PendingPos);
			Buffer.BlockCopy(m_Pending.GetBuffer(), m_PendingPos, next_out, next_out_index, count);
			m_PendingPos += count;
			next_out_index += count;
			avail_out = Math.Max(0, avail_out - count);
			total_out += count;

			// Z_STREAM_END comes only once the compressor has finished and every pending byte has
			// been copied.
			if (flush == JZlib.Z_FINISH && m_Deflater.IsFinished && m_PendingPos == m_Pending.Length)
				return JZlib.Z_STREAM_END;
			return JZlib.Z_OK;
		}
	}
}
