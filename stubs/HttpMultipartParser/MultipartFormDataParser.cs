// Replacement for the HttpMultipartParser library (not served): the members the callers use. The
// body is read whole; every part whose Content-Disposition names a filename is a file part.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace HttpMultipartParser
{
	public class FilePart
	{
		public FilePart(string name, string fileName, Stream data)
		{
			Name = name;
			FileName = fileName;
			Data = data;
		}

		public string Name { get; private set; }
		public string FileName { get; private set; }
		public Stream Data { get; private set; }
	}

	public class MultipartFormDataParser
	{
		public MultipartFormDataParser(Stream stream)
		{
			Files = new List<FilePart>();
			byte[] body;
			using (var memory = new MemoryStream())
			{
				stream.CopyTo(memory);
				body = memory.ToArray();
			}

			// The first line is the boundary delimiter, e.g. "--xyz".
			int firstLineEnd = IndexOf(body, Encoding.ASCII.GetBytes("\r\n"), 0);
			if (firstLineEnd <= 0)
				return;
			byte[] delimiter = Encoding.ASCII.GetBytes("\r\n" + Encoding.ASCII.GetString(body, 0, firstLineEnd));
			int partStart = firstLineEnd + 2;
			while (partStart < body.Length)
			{
				int headersEnd = IndexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), partStart);
				int partEnd = IndexOf(body, delimiter, partStart);
				if (headersEnd < 0 || partEnd < 0 || headersEnd > partEnd)
					break;
				string headers = Encoding.UTF8.GetString(body, partStart, headersEnd - partStart);
				var fileName = Regex.Match(headers, "filename=\"([^\"]*)\"", RegexOptions.IgnoreCase);
				if (fileName.Success)
				{
					var name = Regex.Match(headers, "\\bname=\"([^\"]*)\"", RegexOptions.IgnoreCase);
					int dataStart = headersEnd + 4;
					Files.Add(new FilePart(name.Groups[1].Value, fileName.Groups[1].Value, new MemoryStream(body, dataStart, partEnd - dataStart, false)));
				}
				// Past the delimiter comes "\r\n" before the next part or "--" at the end.
				partStart = partEnd + delimiter.Length + 2;
			}
		}

		public List<FilePart> Files { get; private set; }

		private static int IndexOf(byte[] data, byte[] pattern, int start)
		{
			for (int i = start; i <= data.Length - pattern.Length; i++)
			{
				int j = 0;
				while (j < pattern.Length && data[i + j] == pattern[j])
					j++;
				if (j == pattern.Length)
					return i;
			}
			return -1;
		}
	}
}
