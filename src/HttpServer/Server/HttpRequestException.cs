using System;

namespace PhonebookServer.HttpServer.Server
{
    /// <summary>
    /// Ends a request with the given status code.
    /// </summary>
    public class HttpRequestException : Exception
    {
        public HttpRequestException(string code)
            : this(code, "HTTP " + code)
        {
        }

        public HttpRequestException(string code, string message)
            : base(message)
        {
            ResponseCode = code;
        }

        public string ResponseCode { get; private set; }
    }
}
