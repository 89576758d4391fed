/*
 * Reads and writes big-endian integers, the byte order TrueType tables use, on byte arrays and
 * streams. The four-byte stream writer reuses SetBytes, and ToInt16 reuses ToUInt16.
 */
using System;
using System.IO;

namespace JalvoRia.PDF.Font
{
	/// <summary>
	/// ビッグエンディアンで数値を読み書きします。
	/// </summary>
	internal static class BitConverter2
	{
		/// <summary>
		/// 4 バイトを書き出します。
		/// </summary>
		public static void Write(Stream strm, uint value)
		{
			// A scratch buffer is filled by SetBytes so the byte order is defined in one place.
			byte[] buf = new byte[4];
			SetBytes(buf, 0, value);
			strm.Write(buf, 0, 4);
		}

		/// <summary>
		/// 2 バイトを書き出します。
		/// </summary>
		public static void Write(Stream strm, ushort value)
		{
			strm.WriteByte((byte)(value >> 8));
			strm.WriteByte((byte)value);
		}

		/// <summary>
		/// 2 バイトを配列にセットします。
		/// </summary>
		public static void SetBytes(byte[] buf, int pos, ushort value)
		{
			buf[pos]     = (byte)(value >> 8);
			buf[pos + 1] = (byte)value;
		}

		/// <summary>
		/// 4 バイトを配列にセットします。
		/// </summary>
		public static void SetBytes(byte[] buf, int pos, uint value)
		{
			buf[pos]     = (byte)(value >> 24);
			buf[pos + 1] = (byte)(value >> 16);
			buf[pos + 2] = (byte)(value >> 8);
			buf[pos + 3] = (byte)value;
		}

		/// <summary>
		/// 符号付き 2 バイトを読みます。
		/// </summary>
		public static short ToInt16(byte[] buf, int pos)
		{
			// The unsigned value is reinterpreted as signed, so the bytes 0xFF 0xFE give -2.
			return (short)ToUInt16(buf, pos);
		}

		/// <summary>
		/// 符号なし 2 バイトを読みます。
		/// </summary>
		public static ushort ToUInt16(byte[] buf, int pos)
		{
			// The high byte comes first, so the bytes 0x01 0x02 give 0x0102, which is 258.
			return (ushort)((buf[pos] << 8) | buf[pos + 1]);
		}

		/// <summary>
		/// 符号なし 4 バイトを読みます。
		/// </summary>
		public static uint ToUInt32(byte[] buf, int pos)
		{
			// Each byte is cast to uint before shifting, so a leading byte of 0x80 or more cannot
			// yield a negative int.
			return ((uint)buf[pos] << 24) | ((uint)buf[pos + 1] << 16) | ((uint)buf[pos + 2] << 8) | buf[pos + 3];
		}
	}
}
