using System;

namespace PhonebookServer.HttpServer.Server
{
    public static class UrlEncoding
    {
        /// <summary>
        /// Turns %XX escapes back into characters, read as UTF-8, so "%E9%94%80" gives "销".
        /// </summary>
        public static string Decode(string value)
        {
            return Uri.UnescapeDataString(value);
        }
    }
}
