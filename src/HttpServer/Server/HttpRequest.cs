using System;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Text;

namespace PhonebookServer.HttpServer.Server
{
    public class HttpRequest
    {
        private HttpRequest(HttpServer server, HttpResponse response)
        {
            Server = server;
            Response = response;
            Headers = new NameValueCollection(StringComparer.OrdinalIgnoreCase);
        }

        public HttpServer Server { get; private set; }

        public HttpResponse Response { get; private set; }

        /// <summary>
        /// "GET", "POST" and so on, in capitals.
        /// </summary>
        public string Method { get; private set; }

        /// <summary>
        /// The URL-decoded path, without the query.
        /// </summary>
        public string Path { get; private set; }

        /// <summary>
        /// Header names are matched ignoring case.
        /// </summary>
        public NameValueCollection Headers { get; private set; }

        /// <summary>
        /// The request body, or null when the request has none.
        /// </summary>
        public MemoryStream PostData { get; private set; }

        /// <summary>
        /// In UTC; DateTime.MinValue when the header is absent or unreadable.
        /// </summary>
        public DateTime IfModifiedSince
        {
            get { return DateHeader("If-Modified-Since"); }
        }

        public DateTime IfUnmodifiedSince
        {
            get { return DateHeader("If-Unmodified-Since"); }
        }

        private DateTime DateHeader(string name)
        {
            DateTime value;
            if (DateTime.TryParse(Headers[name], CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out value))
                return value;
            return DateTime.MinValue;
        }

        /// <summary>
        /// Reads the request line, the headers and a body of Content-Length bytes. Returns null
        /// when the connection ends before a request line; a malformed line gives a 400.
        /// </summary>
        internal static HttpRequest Read(HttpServer server, Stream stream, HttpResponse response)
        {
            string requestLine = ReadLine(stream);
            if (string.IsNullOrEmpty(requestLine))
                return null;
            string[] parts = requestLine.Split(' ');
            if (parts.Length != 3)
                throw new HttpRequestException("400", "Bad request line");

            HttpRequest request = new HttpRequest(server, response);
            request.Method = parts[0].ToUpperInvariant();
            int queryStart = parts[1].IndexOf('?');
            request.Path = UrlEncoding.Decode(queryStart < 0 ? parts[1] : parts[1].Substring(0, queryStart));

            for (string line = ReadLine(stream); !string.IsNullOrEmpty(line); line = ReadLine(stream))
            {
                int colon = line.IndexOf(':');
                if (colon > 0)
                    request.Headers.Add(line.Substring(0, colon).Trim(), line.Substring(colon + 1).Trim());
            }

            int length;
            if (int.TryParse(request.Headers["Content-Length"], out length) && length > 0)
            {
                if (string.Equals(request.Headers["Expect"], "100-continue", StringComparison.OrdinalIgnoreCase))
                {
                    byte[] goOn = Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n");
                    stream.Write(goOn, 0, goOn.Length);
                }
                byte[] body = new byte[length];
                for (int read = 0; read < length; )
                {
                    int n = stream.Read(body, read, length - read);
                    if (n == 0)
                        throw new HttpRequestException("400", "Body shorter than Content-Length");
                    read += n;
                }
                request.PostData = new MemoryStream(body);
            }
            return request;
        }

        /// <summary>
        /// Reads up to the next LF, without the line end; null at the end of the stream.
        /// </summary>
        private static string ReadLine(Stream stream)
        {
            MemoryStream line = new MemoryStream();
            int b;
            while ((b = stream.ReadByte()) >= 0 && b != '\n')
                line.WriteByte((byte)b);
            if (b < 0 && line.Length == 0)
                return null;
            return Encoding.UTF8.GetString(line.ToArray()).TrimEnd('\r');
        }
    }
}
