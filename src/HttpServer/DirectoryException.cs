using System.IO;

namespace PhonebookServer.HttpServer
{
    /// <summary>
    /// Any exception related to directories.
    /// </summary>
    public class DirectoryException : IOException
    {
        /// <summary>
        /// The constructors are internal, so only this assembly raises it. Callers can still catch
        /// it as IOException.
        /// </summary>
        internal DirectoryException(string message) : base(message)
        {
        }

        internal DirectoryException() : base()
        {
        }
    }
}
