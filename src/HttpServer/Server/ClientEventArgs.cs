using System;

namespace PhonebookServer.HttpServer.Server
{
    /// <summary>
    /// Contains information about accepted socket.
    /// </summary>
    public class ClientEventArgs : EventArgs
    {
        private HttpClient client;
        public ClientEventArgs(HttpClient client)
        {
            this.client = client;
        }

        /// <summary>
        /// Socket that was accepted.
        /// </summary>
        public HttpClient HttpClient
        {
            get { return client; }
        }
    }

    /// <summary>
    /// Event arguments for <see cref="HttpListener.Request"/>.
    /// </summary>
    public class RequestEventArgs : ClientEventArgs
    {
        private HttpRequest request;
        /// <summary>
        /// This defaults to true, so a request is treated as authenticated unless a handler sets it
        /// false.
        /// </summary>
        private bool isAuthenticated = true;

        /// <summary>
        /// The constructor is internal, so only this assembly creates these arguments.
        /// </summary>
        internal RequestEventArgs(HttpClient client, HttpRequest request)
            : base(client)
        {
            this.request = request;
        }

        /// <summary>
        /// Request
        /// </summary>
        public HttpRequest Request
        {
            get { return request; }
        }

        /// <summary>
        /// Sets whether the request is authenticated.
        /// </summary>
        /// <seealso cref="HttpListener.Request"/>
        public bool IsAuthenticated
        {
            get { return isAuthenticated; }
            set { isAuthenticated = value; }
        }
    }
}
