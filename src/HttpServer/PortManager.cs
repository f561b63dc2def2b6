using PhonebookServer.Utils;
using System.Configuration;

namespace PhonebookServer.HttpServer
{
    /// <summary>
    /// Manages the Web port for this server: starts at the port given by the PORT application setting
    /// (8080 if missing or invalid) and increments until a port that is not in use is found.
    /// </summary>
    public static class PortManager
    {
        /// <summary>
        /// Gets the next available port.
        /// </summary>
        /// <returns></returns>
        public static int GetNextAvailablePort()
        {
            string port = ConfigurationManager.AppSettings["PORT"];
            int webPort = 8080;
            // A failed TryParse sets the out value to 0, so the default must be assigned again. A
            // missing setting is null and also fails.
            if (!int.TryParse(port, out webPort))
            {
                webPort = 8080;
            }
            // Ports are tried upward until one is free. For example, with 8080 and 8081 busy the
            // result is 8082.
            while (NetworkUtil.PortInUse(webPort))
            {
                webPort++;
            }
            return webPort;
        }

    }
}
