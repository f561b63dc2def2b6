/*
 * Answers a request with a menu XML for the phone directory named by Prompt. It loads the
 * directory list through PhonebookHandler, picks the entry that matches Prompt, and builds the XML
 * with the server's URI as its base. The document is saved to memory and written into the chunked
 * response as one UTF-8 text line.
 */
using PhonebookServer.DataAPI;
using PhonebookServer.HttpServer.Server;
using PhonebookServer.Utils;
using System.IO;
using System.Text;
using System.Xml;

namespace PhonebookServer.HttpServer
{
    public class Menu : IFile
    {
        public Menu(string prompt)
        {
            Prompt = prompt;
        }
        /// <summary>
        /// web服务的类型，如果文件类型不同，需要对文件作相应的处理
        /// </summary>
        /// <seealso cref="ContentTypes" />
        public string ContentType
        {
            get { return ContentTypes.GetExtensionType(".xml"); }
        }

        /// <summary>
        /// 当请求到来时记录
        /// </summary>
        /// <param name="request">请求信息</param>
        /// <param name="directory">目录信息</param>
        public void OnFileRequested(HttpRequest request, IDirectory directory)
        {
            request.Response.BeginChunkedOutput();
            // The writer is flushed but not disposed, so ResponseContent is still open when the
            // method returns.
            StreamWriter sw = new StreamWriter(request.Response.ResponseContent);
            // The directory list is fetched again on each request; nothing is cached on this
            // object.
            PhonebookHandler phonebook = new PhonebookHandler();
            SylaraIPPhoneDirectoryList directorys = phonebook.GetDirectorys();
            SylaraIPPhoneDirectory phoneDirectory = SylaraIPPhoneDirectoryList.GetDirectoryByPrompt(Prompt, directorys);
            // ServerUri is passed as text so that the menu can refer to addresses on this server.
            XmlDocument doc = XmlUtils.CreateMenu(request.Server.ServerUri.ToString(), phoneDirectory);

            using (MemoryStream ms = new MemoryStream())
            {
                doc.Save(ms);
                sw.WriteLine(Encoding.UTF8.GetString(ms.ToArray()));
                sw.Flush();
            }
        }
        /// <summary>
        /// 目录名称     
        /// </summary>
        public string Name => null;

        public IDirectory Parent => null;

        /// <summary>
        /// 子目录名称
        /// </summary>
        public string Prompt { get; set; }

        public virtual void Dispose()
        {
        }
    }
}
