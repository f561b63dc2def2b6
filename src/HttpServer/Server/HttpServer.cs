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
