using System;
using System.Net.Sockets;

namespace PhonebookServer.HttpServer.Server
{
    /// <summary>
    /// An accepted connection: it reads one request, has the server answer it and sends the
    /// response, then closes.
    /// </summary>
    public class HttpClient
    {
        private HttpServer server;
        private TcpClient client;

        internal HttpClient(HttpServer server, TcpClient client)
        {
            this.server = server;
            this.client = client;
        }

        internal void Process()
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                HttpResponse response = new HttpResponse(stream);
                try
                {
                    HttpRequest request = HttpRequest.Read(server, stream, response);
                    // A connection closed before any request line needs no answer.
                    if (request == null)
                        return;
                    server.HandleRequest(this, request);
                }
                catch (HttpRequestException e)
                {
                    response.ResponseCode = e.ResponseCode;
                }
                catch (Exception e)
                {
                    server.Log.WriteLine(e);
                    response.ResponseCode = "500";
                }
                try
                {
                    response.End();
                }
                catch (Exception e)
                {
                    server.Log.WriteLine(e);
                }
            }
        }
    }
}
