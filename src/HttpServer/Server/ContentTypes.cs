namespace PhonebookServer.HttpServer.Server
{
    public static class ContentTypes
    {
        /// <summary>
        /// The MIME type for a file extension such as ".xml"; unknown ones are sent as bytes.
        /// </summary>
        public static string GetExtensionType(string extension)
        {
            switch (extension.ToLowerInvariant())
            {
                case ".xml":
                    return "text/xml";
                case ".txt":
                    return "text/plain";
                case ".htm":
                case ".html":
                    return "text/html";
                case ".png":
                    return "image/png";
                case ".jpg":
                case ".jpeg":
                    return "image/jpeg";
                default:
                    return "application/octet-stream";
            }
        }
    }
}
