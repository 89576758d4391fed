using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using ICSharpCode.SharpZipLib.Zip.Compression;

namespace ExcelCreator.Tests
{
	/// <summary>Reads back a written PDF: objects by number, xref, trailer, inflated streams.</summary>
	internal class PdfRead
	{
		public readonly byte[] Bytes;
		public readonly string Text;
		public readonly Dictionary<int, int> Offsets = new Dictionary<int, int>();

		public PdfRead(byte[] bytes)
		{
			Bytes = bytes;
			// Latin-1 maps each byte to exactly one char, so an index into Text is also an offset
			// into Bytes. RawStream depends on this.
			Text = Encoding.GetEncoding(28591).GetString(bytes);
			// Only generation 0 objects that start a line are indexed. When an object number
			// appears twice, the later offset wins.
			foreach (Match m in Regex.Matches(Text, @"(?<=^|[\r\n])(\d+) 0 obj"))
				Offsets[int.Parse(m.Groups[1].Value)] = m.Index;
		}

		/// <summary>
		/// The last trailer in the file is taken. With none, LastIndexOf gives -1 and Substring
		/// throws.
		/// </summary>
		public string Trailer { get { return Text.Substring(Text.LastIndexOf("trailer")); } }

		/// <summary>The text of object n up to its stream or endobj.</summary>
		public string Object(int n)
		{
			int start = Offsets[n];
			int end = Text.IndexOf("endobj", start);
			int s = Text.IndexOf("stream\r\n", start);
			// A stream keyword counts only if it comes before this object's endobj, so the next
			// object's stream is never included.
			return Text.Substring(start, (s > 0 && s < end ? s : end) - start);
		}

		/// <summary>The numbers of the objects whose dictionary holds the text.</summary>
		public List<int> Find(string text)
		{
			List<int> found = new List<int>();
			foreach (int n in Offsets.Keys)
				if (Object(n).Contains(text))
					found.Add(n);
			found.Sort();
			return found;
		}

		/// <summary>The raw stream bytes of object n (null if it has none).</summary>
		public byte[] RawStream(int n)
		{
			string head = Object(n);
			Match len = Regex.Match(head, @"/Length (\d+)");
			int s = Text.IndexOf("stream\r\n", Offsets[n]);
			if (!len.Success || s < 0 || s > Text.IndexOf("endobj", Offsets[n]))
				return null;
			byte[] data = new byte[int.Parse(len.Groups[1].Value)];
			// Skip the 8 chars of "stream\r\n". The byte count comes from a direct /Length number.
			Array.Copy(Bytes, s + 8, data, 0, data.Length);
			return data;
		}

		/// <summary>The stream of object n, inflated when it is /FlateDecode.</summary>
		public byte[] Stream(int n)
		{
			byte[] raw = RawStream(n);
			if (raw == null || !Object(n).Contains("/FlateDecode"))
				return raw;
			Inflater inf = new Inflater();
			inf.SetInput(raw);
			MemoryStream ms = new MemoryStream();
			byte[] buf = new byte[4096];
			int k;
			// Inflate returns 0 both when it needs input and when it is done, so the loop keeps
			// going while neither is true.
			while ((k = inf.Inflate(buf)) > 0 || !inf.IsFinished && !inf.IsNeedingInput)
				ms.Write(buf, 0, k);
			if (!inf.IsFinished)
				throw new InvalidDataException("flate stream of object " + n + " is incomplete");
			return ms.ToArray();
		}

		/// <summary>The text poppler's pdftotext extracts (with the user password, if any).</summary>
		public string ToText(string password = null)
		{
			return Poppler("pdftotext", password);
		}

		/// <summary>What a poppler tool (pdftotext, pdfinfo) prints for this PDF; null when it fails.</summary>
		public string Poppler(string tool, string password = null)
		{
			string file = Path.GetTempFileName();
			File.WriteAllBytes(file, Bytes);
			System.Diagnostics.ProcessStartInfo psi = new System.Diagnostics.ProcessStartInfo(tool,
				(password == null ? "" : "-upw " + password + " ") + file + (tool == "pdftotext" ? " -" : ""));
			psi.UseShellExecute = false;
			psi.RedirectStandardOutput = true;
			psi.RedirectStandardError = true;
			psi.StandardOutputEncoding = Encoding.UTF8;
			using (System.Diagnostics.Process p = System.Diagnostics.Process.Start(psi))
			{
				// Stdout is read to its end before waiting, so a full pipe cannot keep the tool
				// from exiting.
				string text = p.StandardOutput.ReadToEnd();
				p.WaitForExit();
				File.Delete(file);
				return p.ExitCode == 0 ? text : null;
			}
		}

		/// <summary>Page p (0-based) as pdftoppm draws it at dpi.</summary>
		public System.Drawing.Bitmap Render(int p, int dpi)
		{
			string file = Path.GetTempFileName();
			File.WriteAllBytes(file, Bytes);
			using (System.Diagnostics.Process pr = System.Diagnostics.Process.Start("pdftoppm",
				"-png -singlefile -r " + dpi + " -f " + (p + 1) + " -l " + (p + 1) + " " + file + " " + file))
				pr.WaitForExit();
			byte[] png = File.ReadAllBytes(file + ".png");
			File.Delete(file);
			File.Delete(file + ".png");
			return new System.Drawing.Bitmap(new MemoryStream(png));
		}

		public string StreamText(int n)
		{
			return Encoding.GetEncoding(28591).GetString(Stream(n));
		}

		/// <summary>The inflated content of page p (0-based), through /Contents.</summary>
		public string PageContent(int p)
		{
			// The trailing CRLF keeps /Type /Pages out. Pages are taken in object-number order.
			int page = Find("/Type /Page\r\n")[p];
			Match c = Regex.Match(Object(page), @"/Contents (\d+) 0 R");
			return StreamText(int.Parse(c.Groups[1].Value));
		}
	}
}
