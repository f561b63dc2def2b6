/*
 * Runs the HTTP phone book server on a loopback port and talks to it as a phone or browser would.
 * Each test gets a fresh database holding Sales, East under Sales, and a top-level directory with
 * a Chinese prompt, plus four contacts. It also gets a server on a free port with no login, which
 * Dispose stops unless the test has already stopped it. Send returns the status and body even for
 * error statuses, and Xml checks the status before parsing. Other tests start a second server with
 * a user, round-trip an LdapAuthenticator through BinaryFormatter, and drive DriveFile and the
 * request parser on in-memory streams.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Xml;
using PhonebookServer.DataAPI;
using PhonebookServer.HttpServer;
using PhonebookServer.HttpServer.Server;
using Xunit;

namespace PhonebookServer.Tests
{
    [Collection("Database")]
    public class WebServerTests : IDisposable
    {
        private readonly HttpWebServer server;
        private readonly string baseUri;

        public WebServerTests()
        {
            TestDatabase.Create();
            // East is nested under Sales, so the root menu must link Sales as a menu rather than a
            // contact page.
            int sales = StorageTests.AddDirectory(0, "Sales");
            int east = StorageTests.AddDirectory(sales, "East");
            // The non-ASCII prompt checks that directory names survive inside URLs.
            int chinese = StorageTests.AddDirectory(0, "销售");
            new PhonebookHandler().AddContacts(new List<DirectoryEntry>
            {
                StorageTests.Contact(sales, "Sam", "300"),
                StorageTests.Contact(east, "Eve", "301"),
                StorageTests.Contact(east, "Evan", "302"),
                StorageTests.Contact(chinese, "王伟", "400"),
            });

            // A null user name starts the server without authentication.
            server = Start(FreePort(), null, null);
            baseUri = "http://127.0.0.1:" + server.Port + "/";
        }

        public void Dispose()
        {
            // The guard is needed because the last test stops the server itself.
            if (server.IsRunning)
                server.Stop();
        }

        private static int FreePort()
        {
            // Binding to port 0 lets the system pick an unused port. The listener is stopped at
            // once, so the server can take that port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>
        /// Starts the server as MainWindow.StartServer does.
        /// </summary>
        private static HttpWebServer Start(int port, string authName, string authPwd)
        {
            HttpWebServer web = new HttpWebServer("127.0.0.1", port);
            BasicAuthenticator basic = web.Authenticator as BasicAuthenticator;
            // Clearing authentication and users first makes a server built without a name accept
            // every request. A user and RequireAuthentication are set only when a name is given.
            web.RequireAuthentication = false;
            basic.ClearUser();
            if (authName != null)
            {
                basic.AddUser(authName, authPwd);
                web.RequireAuthentication = true;
            }
            web.Start();
            return web;
        }

        private static HttpStatusCode Send(string uri, string body, out string answer, string credentials = null)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
            request.Proxy = null;
            if (credentials != null)
                request.Headers["Authorization"] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(credentials));
            if (body != null)
            {
                // A body turns the request into a POST; without one it stays a GET.
                request.Method = "POST";
                byte[] bytes = Encoding.UTF8.GetBytes(body);
                using (Stream stream = request.GetRequestStream())
                    stream.Write(bytes, 0, bytes.Length);
            }
            HttpWebResponse response;
            try
            {
                // GetResponse throws on 4xx and 5xx statuses. The catch keeps that response, so
                // its status and body can still be read. A failure with no response, such as a
                // refused connection, still throws.
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException e) when (e.Response != null)
            {
                response = (HttpWebResponse)e.Response;
            }
            using (response)
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                answer = reader.ReadToEnd();
                return response.StatusCode;
            }
        }

        private static XmlDocument Xml(HttpStatusCode expected, HttpStatusCode status, string answer)
        {
            // The status is checked before parsing, so a wrong status is reported as such rather
            // than as bad XML.
            Assert.Equal(expected, status);
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(answer);
            return doc;
        }

        private XmlDocument Get(string path)
        {
            string answer;
            HttpStatusCode status = Send(baseUri + path, null, out answer);
            return Xml(HttpStatusCode.OK, status, answer);
        }

        private static IEnumerable<string> Texts(XmlDocument doc, string xpath)
        {
            return doc.SelectNodes(xpath).Cast<XmlNode>().Select(n => n.InnerText);
        }

        [Fact]
        public void MenusLinkTheirDirectoriesAndDirectoryPagesListTheirContacts()
        {
            XmlDocument root = Get("");
            Assert.Equal("Root Menu", root.SelectSingleNode("/SylaraIPPhoneMenu/Title").InnerText);
            // A top-level directory with subdirectories is linked as Name_Menu.xml, and one
            // without as Name_Contacts.xml. So Sales gets a menu and 销售 gets a contact page.
            Assert.Equal(new[] { baseUri + "Sales_Menu.xml", baseUri + "销售_Contacts.xml" }, Texts(root, "//MenuItem/URL").OrderBy(u => u));

            XmlDocument sales = Get("Sales_Menu.xml");
            // A menu links its own contacts first and then each subdirectory. The order is checked
            // because the list is not sorted.
            Assert.Equal(new[] { baseUri + "Sales_Contacts.xml", baseUri + "East_Contacts.xml" }, Texts(sales, "//MenuItem/URL"));

            XmlDocument east = Get("East_Contacts.xml");
            Assert.Equal("East", east.SelectSingleNode("/SylaraIPPhoneDirectory/Prompt").InnerText);
            Assert.Equal(new[] { "Evan", "Eve" }, Texts(east, "//DirectoryEntry/Name").OrderBy(n => n));

            // A phone sends the link's prompt percent-encoded as UTF-8.
            XmlDocument chinese = Get(Uri.EscapeDataString("销售") + "_Contacts.xml");
            // The escaped name must reach the same directory as the raw prompt, which holds only
            // 王伟's number.
            Assert.Equal(new[] { "400" }, Texts(chinese, "//DirectoryEntry/Telephone"));
        }

        /// <summary>
        /// Builds the search message. exactsearch is 1 or 0, pagecount is the number of results per
        /// page, and pagenum counts pages from 1. The condition is inserted as it is, without
        /// escaping.
        /// </summary>
        private static string SearchBody(bool exact, string condition, int pageCount, int pageNum)
        {
            return "<message><head><appid>1</appid></head><body><params><exactsearch>" + (exact ? 1 : 0) + "</exactsearch><condition>" + condition
                + "</condition><pagecount>" + pageCount + "</pagecount><pagenum>" + pageNum + "</pagenum></params></body></message>";
        }

        [Fact]
        public void SearchAnswersExactAndPagedPartialMatches()
        {
            string answer;
            XmlDocument exact = Xml(HttpStatusCode.OK, Send(baseUri, SearchBody(true, "301", 10, 1), out answer), answer);
            // retcode 0 means matches were found.
            Assert.Equal("0", exact.SelectSingleNode("//head/retcode").InnerText);
            Assert.Equal(new[] { "Eve" }, Texts(exact, "//bean/name"));

            List<string> pages = new List<string>();
            for (int page = 1; page <= 3; page++)
            {
                // Two contacts match "Ev" and there is one result per page, so pages 1 and 2 each
                // give one name and page 3 gives none.
                XmlDocument partial = Xml(HttpStatusCode.OK, Send(baseUri, SearchBody(false, "Ev", 1, page), out answer), answer);
                pages.AddRange(Texts(partial, "//bean/name"));
            }
            Assert.Equal(new[] { "Evan", "Eve" }, pages.OrderBy(n => n));

            XmlDocument none = Xml(HttpStatusCode.OK, Send(baseUri, SearchBody(true, "999", 10, 1), out answer), answer);
            // With no match, retcode is 1 and no bean element is sent.
            Assert.Equal("1", none.SelectSingleNode("//head/retcode").InnerText);
            Assert.Empty(Texts(none, "//bean"));
        }

        private static string ImageBody(string contact, string size, string context)
        {
            return "<message><user>" + contact + "</user><imageType>Photo</imageType><imageSize>" + size + "</imageSize>"
                + (context == null ? "" : "<imageContext>" + context + "</imageContext>") + "</message>";
        }

        [Fact]
        public void AnUploadedPhotoIsFoundAgainByItsContact()
        {
            string png;
            using (Bitmap bitmap = new Bitmap(4, 4))
            using (MemoryStream ms = new MemoryStream())
            {
                bitmap.SetPixel(0, 0, Color.Red);
                bitmap.Save(ms, ImageFormat.Png);
                png = Convert.ToBase64String(ms.ToArray());
            }
            // The contact name is new on each run, so the search below can only find this upload.
            string contact = "301-" + Guid.NewGuid().ToString("N");
            string answer;
            // A 4-by-4 PNG is uploaded with the requested size "8x8". Here retcode 1 means the
            // upload succeeded.
            XmlDocument upload = Xml(HttpStatusCode.OK, Send(baseUri + ImageHandler.UPLOAD, ImageBody(contact, "8x8", "data:image/png;base64," + png), out answer), answer);
            Assert.Equal("1", upload.SelectSingleNode("//retcode").InnerText);

            XmlDocument search = Xml(HttpStatusCode.OK, Send(baseUri + ImageHandler.SEARCH, ImageBody(contact, "8x8", null), out answer), answer);
            Assert.Equal("1", search.SelectSingleNode("//retcode").InnerText);
            string found = search.SelectSingleNode("//body/imageContext").InnerText;
            Assert.StartsWith("data:image/png;base64,", found);
            using (Bitmap stored = new Bitmap(new MemoryStream(Convert.FromBase64String(found.Substring("data:image/png;base64,".Length)))))
                Assert.Equal(new Size(8, 8), stored.Size);

            // An unknown contact has no photo; a request without a body is refused.
            XmlDocument missing = Xml(HttpStatusCode.OK, Send(baseUri + ImageHandler.SEARCH, ImageBody("nobody-" + contact, "8x8", null), out answer), answer);
            // For the photo search, retcode 0 means no photo.
            Assert.Equal("0", missing.SelectSingleNode("//retcode").InnerText);
            // An upload with an empty body is refused with 400.
            Assert.Equal(HttpStatusCode.BadRequest, Send(baseUri + ImageHandler.UPLOAD, "", out answer));
        }

        [Fact]
        public void AUserAndPasswordAreRequiredOnceSet()
        {
            // This second server runs on its own port beside the open one, with one user.
            HttpWebServer guarded = Start(FreePort(), "admin", "secret");
            try
            {
                string uri = "http://127.0.0.1:" + guarded.Port + "/";
                string answer;
                // A request with no Authorization header is refused just as one with a wrong
                // password is. Only the right pair gets the root menu.
                Assert.Equal(HttpStatusCode.Unauthorized, Send(uri, null, out answer));
                Assert.Equal(HttpStatusCode.Unauthorized, Send(uri, null, out answer, "admin:wrong"));
                Assert.Equal(HttpStatusCode.OK, Send(uri, null, out answer, "admin:secret"));
                Assert.Contains("Sales_Menu.xml", answer);
            }
            finally
            {
                guarded.Stop();
            }
        }

        [Fact]
        public void AnLdapLoginThatCannotBindIsRefusedAfterTheAuthenticatorIsStoredAndLoaded()
        {
            BinaryFormatter formatter = new BinaryFormatter();
            MemoryStream stored = new MemoryStream();
            // The port has just been freed, so nothing is listening there and the bind cannot
            // succeed. The authenticator must also survive BinaryFormatter serialization.
            formatter.Serialize(stored, new LdapAuthenticator("LDAP://127.0.0.1:" + FreePort() + "/dc=example"));
            stored.Position = 0;
            // The copy loaded from the stream answers false instead of throwing.
            Assert.False(((LdapAuthenticator)formatter.Deserialize(stored)).Authenticate("admin", "secret"));
        }

        private static HttpResponse RequestFile(DriveFile file, string header, DateTime date)
        {
            // The "r" format appends GMT but does not convert the time, which is why the test
            // passes UTC times.
            byte[] bytes = Encoding.ASCII.GetBytes("GET /file HTTP/1.1\r\n" + header + ": " + date.ToString("r") + "\r\n\r\n");
            HttpResponse response = new HttpResponse(new MemoryStream());
            // HttpRequest.Read parses the raw bytes into a request tied to this response.
            // OnFileRequested then sets the code and, when it serves the file, ResponseContent.
            file.OnFileRequested(HttpRequest.Read(null, new MemoryStream(bytes), response), null);
            if (response.ResponseContent != null)
                response.ResponseContent.Close();
            return response;
        }

        [Fact]
        public void AFileIsServedUnlessItsConditionalHeaderHoldsItBack()
        {
            string path = Path.GetTempFileName();
            try
            {
                DriveFile file = new DriveFile(path, null);
                DateTime written = File.GetLastWriteTimeUtc(path);
                // The file changed after the day before, so it is served with 200 and content. A
                // date one day after the write gives 304 instead.
                HttpResponse changed = RequestFile(file, "If-Modified-Since", written.AddDays(-1));
                Assert.Equal("200", changed.ResponseCode);
                Assert.NotNull(changed.ResponseContent);
                Assert.Equal("304", RequestFile(file, "If-Modified-Since", written.AddDays(1)).ResponseCode);
                // The file is unchanged since the day after, so it is served. Against the day
                // before, the precondition fails with 412.
                HttpResponse unchanged = RequestFile(file, "If-Unmodified-Since", written.AddDays(1));
                Assert.Equal("200", unchanged.ResponseCode);
                Assert.NotNull(unchanged.ResponseContent);
                Assert.Equal("412", RequestFile(file, "If-Unmodified-Since", written.AddDays(-1)).ResponseCode);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void UnknownPathsAreNotFoundBadRequestsRefusedAndStopFreesThePort()
        {
            string answer;
            // "Sales.xml" has neither the _Menu nor the _Contacts suffix, so it is not found.
            Assert.Equal(HttpStatusCode.NotFound, Send(baseUri + "Sales.xml", null, out answer));
            using (TcpClient raw = new TcpClient("127.0.0.1", server.Port))
            {
                // "HELLO" is not a valid request line, so the server answers with a 400 status
                // line.
                byte[] request = Encoding.ASCII.GetBytes("HELLO\r\n\r\n");
                raw.GetStream().Write(request, 0, request.Length);
                Assert.StartsWith("HTTP/1.1 400 ", new StreamReader(raw.GetStream()).ReadLine());
            }
            Assert.Equal("http://127.0.0.1:" + server.Port + "/", server.ServerUri.ToString());

            // After Stop, a new listener can bind the same port. Start would throw a
            // SocketException if the port were still held.
            server.Stop();
            Assert.False(server.IsRunning);
            TcpListener again = new TcpListener(IPAddress.Parse("127.0.0.1"), server.Port);
            again.Start();
            again.Stop();
        }
    }
}
