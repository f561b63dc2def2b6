/*
 * Serves a contact list as one XML response. Each request builds an XmlDocument from the Query
 * parameters and Prompt, serializes it into memory, and writes the text to the response stream as
 * chunked output. Query and Prompt are read only at request time, so both must be set before
 * OnFileRequested runs.
 */
using PhonebookServer.HttpServer.Server;
using PhonebookServer.Utils;
using System.IO;
using System.Text;
using System.Xml;

namespace PhonebookServer.HttpServer
{

    public class Contacts : IFile
    {
        /// <summary>
        /// 联系人
        /// </summary>
        /// <param name="prompt">菜单名称</param>
        public Contacts(string prompt)
        {
            Prompt = prompt;
        }
        /// <summary>
        /// 电话簿类型
        /// </summary>
        /// <seealso cref="ContentTypes" />
        public string ContentType
        {
            get { return ContentTypes.GetExtensionType(".xml"); }
        }
        /// <summary>
        /// 请求参数
        /// </summary>
        public ContactsQuery Query { get; set; }

        public void OnFileRequested(HttpRequest request, IDirectory directory)
        {
            // Chunked output is started first because the writer below is bound to ResponseContent
            // as it stands after this call.
            request.Response.BeginChunkedOutput();
            // Disposing the writer at the end of this block also closes ResponseContent.
            using (StreamWriter sw = new StreamWriter(request.Response.ResponseContent))
            {
                XmlDocument doc = XmlUtils.CreateContacts(Query, Prompt, null);
                using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
                {
                    // With PreserveWhitespace set, Save keeps whitespace nodes as they are instead
                    // of reformatting the output.
                    doc.PreserveWhitespace = true;
                    doc.Save(ms);

                    // The saved bytes are decoded as UTF-8 and written as a single line.
                    sw.WriteLine(Encoding.UTF8.GetString(ms.ToArray()));
                    sw.Flush();
                }
            }
        }

        /// <summary>
        ///菜单名称
        /// </summary>
        public string Prompt { get; set; }

        public string Name => null;

        public IDirectory Parent => null;

        public virtual void Dispose()
        {
        }
    }
}
