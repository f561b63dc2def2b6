using System.Globalization;
using System.IO;
using System.Text;

namespace PhonebookServer.HttpServer.Server
{
	/// <summary>
	/// Stream that sends a HTTP response as chunks.
	/// </summary>
	internal class ChunkedStream : ImmediateResponseStream
	{
		public ChunkedStream(Stream outputStream)
			: base(outputStream)
		{
		}

		/// <summary>
		/// Each Write becomes one chunk: the size in hex, CRLF, the data, then CRLF. For example,
		/// 300 bytes get the size line "12c". A count of 0 produces "0\r\n\r\n", which ends a
		/// chunked body.
		/// </summary>
		public override void Write(byte[] buffer, int offset, int count)
		{
			// It's not that nessecary to send every chunk as a
			// specific packet so we might do some improvements by
			// writing them to a temporary buffer.
			byte[] header =
				Encoding.UTF8.GetBytes(count.ToString("x", CultureInfo.InvariantCulture) + "\r\n");

			outputStream.Write(header, 0, header.Length);

			// Write the entire data block ourselves.
			base.Write(buffer, offset, count, false);

			// \r\n
			outputStream.Write(new byte[] { 13, 10 }, 0, 2);
			// Flushing after every chunk sends it immediately rather than holding it in the output
			// stream.
			outputStream.Flush();
		}
	}
}
