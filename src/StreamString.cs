using System;
using System.IO;
using System.Text;

namespace qualalor
{
	/// <summary>
	/// Sends and reads strings over a pipe stream, one message each: a two-byte big-endian length
	/// followed by the string's UTF-16 bytes.
	/// </summary>
	public class StreamString
	{
		private Stream ioStream;
		private UnicodeEncoding streamEncoding = new UnicodeEncoding();

		public StreamString(Stream ioStream) {
			this.ioStream = ioStream;
		}

		// A closed stream gives -1 for both length bytes, and the negative size then throws
		// OverflowException, which the pipe server catches.
		public string ReadString() {
			int len = ioStream.ReadByte() * 256;
			len += ioStream.ReadByte();
			byte[] inBuffer = new byte[len];
			int read = 0;
			while (read < len) {
				int n = ioStream.Read(inBuffer, read, len - read);
				if (n <= 0) break;
				read += n;
			}
			return streamEncoding.GetString(inBuffer, 0, read);
		}

		// The length prefix holds at most 65535; a longer string is cut at 65534 bytes, a whole character.
		public void WriteString(string outString) {
			byte[] outBuffer = streamEncoding.GetBytes(outString);
			int len = Math.Min(outBuffer.Length, UInt16.MaxValue - 1);
			ioStream.WriteByte((byte)(len / 256));
			ioStream.WriteByte((byte)(len & 255));
			ioStream.Write(outBuffer, 0, len);
			ioStream.Flush();
		}
	}
}
