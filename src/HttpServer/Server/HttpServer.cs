namespace PhonebookServer.HttpServer.Server {
	using System.Net.Sockets;
	using System.Security.Cryptography.X509Certificates;
	using PhonebookServer.Log;

	/// <summary>
	/// Whether the server listens with plain HTTP or with TLS.
	/// </summary>
	public enum HttpProtocol {
		Http,
		Https
	}

	/// <summary>
	/// Whether a connection stays open for further requests after a response or is closed.
	/// </summary>
	public enum ConnectionMode {
		KeepAlive,
		Close
	}

	/// <summary>
	/// An authentication class with methods that are called when a HTTP Server is used with authentication.
	/// </summary>
	public interface IAuthenticator {
		/// <summary>
		/// Authenticates the specified username.
		/// </summary>
		/// <param name="username">The username.</param>
		/// <param name="password">The password.</param>
		/// <returns></returns>
		bool Authenticate(string username, string password);
	}
}

namespace PhonebookServer.HttpServer.Server {
	using System;
	using System.IO;
	using System.Net;
	using System.Net.Sockets;
	using System.Text;
	using System.Threading;

	/// <summary>
	/// Listens on one address and port and answers each connection with one request and its
	/// response. Subclasses answer the requests in OnRequestReceived.
	/// </summary>
	public abstract class HttpServer {
		private IPAddress address;
		private TcpListener listener;

		protected HttpServer(string address, int port) {
			this.address = IPAddress.Parse(address);
			this.Port = port;
			this.Log = Console.Out;
		}

		/// <summary>
		/// Takes effect at the next Start.
		/// </summary>
		public int Port { get; set; }

		public bool IsRunning { get; private set; }

		/// <summary>
		/// "http://address:port/", the base of every link the server hands out.
		/// </summary>
		public Uri ServerUri {
			get { return new UriBuilder("http", address.ToString(), Port).Uri; }
		}

		public IAuthenticator Authenticator { get; set; }

		/// <summary>
		/// When set, a request passes only with Basic credentials that the Authenticator accepts.
		/// </summary>
		public bool RequireAuthentication { get; set; }

		/// <summary>
		/// Where errors met while answering are written.
		/// </summary>
		public TextWriter Log { get; set; }

		public void Start() {
			listener = new TcpListener(address, Port);
			listener.Start();
			IsRunning = true;
			Thread acceptThread = new Thread(AcceptClients);
			acceptThread.IsBackground = true;
			acceptThread.Start();
		}

		public void Stop() {
			IsRunning = false;
			listener.Stop();
		}

		private void AcceptClients() {
			while (IsRunning) {
				try {
					HttpClient client = new HttpClient(this, listener.AcceptTcpClient());
					ThreadPool.QueueUserWorkItem(state => client.Process());
				} catch (Exception e) {
					// Stop closes the listener under a waiting accept; only other failures are logged.
					if (IsRunning)
						Log.WriteLine(e);
				}
			}
		}

		/// <summary>
		/// Passes the request on to OnRequestReceived, or answers 401 when authentication is
		/// required and the request's credentials don't pass.
		/// </summary>
		internal void HandleRequest(HttpClient client, HttpRequest request) {
			RequestEventArgs e = new RequestEventArgs(client, request);
			if (RequireAuthentication)
				e.IsAuthenticated = IsAuthorized(request.Headers["Authorization"]);
			if (!e.IsAuthenticated) {
				request.Response.ResponseCode = "401";
				request.Response.Headers["WWW-Authenticate"] = "Basic realm=\"PhonebookServer\"";
				return;
			}
			OnRequestReceived(e);
		}

		private bool IsAuthorized(string authorization) {
			if (Authenticator == null || authorization == null || !authorization.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
				return false;
			string credentials;
			try {
				credentials = Encoding.UTF8.GetString(Convert.FromBase64String(authorization.Substring("Basic ".Length).Trim()));
			} catch (FormatException) {
				return false;
			}
			int colon = credentials.IndexOf(':');
			return colon >= 0 && Authenticator.Authenticate(credentials.Substring(0, colon), credentials.Substring(colon + 1));
		}

		/// <summary>
		/// Answers an authenticated request by filling in request.Response.
		/// </summary>
		protected abstract void OnRequestReceived(RequestEventArgs e);
	}
}
