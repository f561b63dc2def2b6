using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;

namespace PhonebookServer.HttpServer.Server
{
    /// <summary>
    /// The answer to one request. Its body is either ResponseContent, sent whole with a length
    /// when the request has been answered, or written chunk by chunk after BeginChunkedOutput.
    /// </summary>
    public class HttpResponse
    {
        private Stream outputStream;
        private ChunkedStream chunkedStream;

        internal HttpResponse(Stream outputStream)
        {
            this.outputStream = outputStream;
            ResponseCode = "200";
            Headers = new NameValueCollection();
        }

        /// <summary>
        /// The status code as text, "200" unless changed.
        /// </summary>
        public string ResponseCode { get; set; }

        public string ContentType { get; set; }

        public NameValueCollection Headers { get; private set; }

        public Stream ResponseContent { get; set; }

        /// <summary>
        /// Sends the status line and headers at once; what is then written to ResponseContent goes
        /// out as chunks.
        /// </summary>
        public void BeginChunkedOutput()
        {
            Headers["Transfer-Encoding"] = "chunked";
            WriteHeaders();
            chunkedStream = new ChunkedStream(outputStream);
            ResponseContent = chunkedStream;
        }

        /// <summary>
        /// Finishes the response: a chunked body gets its closing zero-length chunk, any other is
        /// sent now with its length.
        /// </summary>
        internal void End()
        {
            if (chunkedStream != null)
            {
                chunkedStream.Write(new byte[0], 0, 0);
                return;
            }
            MemoryStream body = new MemoryStream();
            using (Stream content = ResponseContent)
            {
                if (content != null)
                    content.CopyTo(body);
            }
            Headers["Content-Length"] = body.Length.ToString();
            WriteHeaders();
            body.WriteTo(outputStream);
            outputStream.Flush();
        }

        private void WriteHeaders()
        {
            StringBuilder head = new StringBuilder();
            head.Append("HTTP/1.1 " + ResponseCode + " " + (HttpStatusCode)int.Parse(ResponseCode) + "\r\n");
            if (ContentType != null)
                head.Append("Content-Type: " + ContentType + "\r\n");
            head.Append("Connection: close\r\n");
            foreach (string name in Headers)
                head.Append(name + ": " + Headers[name] + "\r\n");
            head.Append("\r\n");
            byte[] bytes = Encoding.UTF8.GetBytes(head.ToString());
            outputStream.Write(bytes, 0, bytes.Length);
        }
    }
}
