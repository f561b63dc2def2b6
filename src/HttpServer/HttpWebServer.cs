/*
 * Routes the phones' requests. A POST to the search or upload action goes to ImageHandler, any
 * other POST is parsed as a contacts query, the root path gives a Menu, and other paths are mapped
 * by their suffix to a directory's Menu or Contacts. The chosen IFile gets the response's content
 * type and writes the answer; when no file matches, an HttpRequestException ends the request with
 * 404. The constructor installs a BasicAuthenticator as the server's Authenticator.
 */
using PhonebookServer.HttpServer.Server;
using System.Text;

namespace PhonebookServer.HttpServer
{
    /// <summary>
    /// The phones' web server: menus and directory pages by prompt, the search, and contact
    /// photos. Links have the form "http://address:port/&lt;prompt&gt;_Menu.xml" or
    /// "_Contacts.xml" (XmlUtils.CreateMenu).
    /// </summary>
    public class HttpWebServer : Server.HttpServer
    {
        public HttpWebServer(string address)
            : this(address, 80)
        {
        }

        public HttpWebServer(string address, int port)
            : base(address, port)
        {
            // Starts with no users; its Authenticate accepts only names later added with AddUser.
            Authenticator = new BasicAuthenticator();
        }

        protected override void OnRequestReceived(RequestEventArgs e)
        {
            HttpRequest request = e.Request;
            IFile file = null;
            if (request.Method == "POST")
            {
                // The action is the path without its leading slash.
                string action = request.Path.TrimStart('/');
                if (action == ImageHandler.SEARCH || action == ImageHandler.UPLOAD)
                {
                    request.Response.ContentType = ContentTypes.GetExtensionType(".xml");
                    ImageHandler handler = new ImageHandler(request);
                    if (action == ImageHandler.SEARCH)
                        handler.SearchImage();
                    else
                        handler.UploadImage();
                    // Returns before the file handling below, so the ImageHandler alone writes the
                    // response.
                    return;
                }
                // Any other POST is a phone's search.
                Contacts search = new Contacts(null);
                // The whole body is read as UTF-8 text and handed to ContactsQuery.Parse.
                search.Query = ContactsQuery.Parse(Encoding.UTF8.GetString(request.PostData.ToArray()));
                file = search;
            }
            else if (request.Path == "/")
            {
                // The root path builds a Menu with a null prompt.
                file = new Menu(null);
            }
            else
            {
                file = GetFile(request.Path.TrimStart('/'));
            }

            // Both a POST that matches no action and an unknown path end up here only through
            // GetFile returning null.
            if (file == null)
                throw new HttpRequestException("404");
            request.Response.ContentType = file.ContentType;
            file.OnFileRequested(request, null);
        }

        /// <summary>
        /// "&lt;prompt&gt;_Menu.xml" gives that directory's Menu, "&lt;prompt&gt;_Contacts.xml" its
        /// Contacts; any other name null.
        /// </summary>
        private static IFile GetFile(string name)
        {
            // With the suffix "_Menu.xml", "Sales_Menu.xml" loses its last nine characters and
            // gives Menu("Sales"); a name that is only the suffix gives an empty prompt.
            string menu = "_" + FileType.MENU + ".xml";
            string contacts = "_" + FileType.CONTACTS + ".xml";
            if (name.EndsWith(menu))
                return new Menu(name.Substring(0, name.Length - menu.Length));
            if (name.EndsWith(contacts))
                return new Contacts(name.Substring(0, name.Length - contacts.Length));
            return null;
        }
    }
}
