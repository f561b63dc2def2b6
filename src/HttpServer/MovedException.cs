/*
 * Signals a redirect: it carries the target path and passes "302" as the HttpRequestException
 * code.
 */
using PhonebookServer.HttpServer.Server;

namespace PhonebookServer.HttpServer
{
	public class MovedException : HttpRequestException
	{
		string newPath;
		public MovedException(string newPath)
			: base("302")
		{
			this.newPath = newPath;
		}

		public string NewPath
		{
			get { return newPath; }
		}
	}
}
