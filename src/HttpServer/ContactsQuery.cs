/*
 * Turns an XML request body into a ContactsQuery. The text is loaded as an XmlDocument, and the
 * children of message/head and message/body/params are matched by element name onto properties.
 * Elements with other names are ignored, and absent ones leave the defaults (0, false, null).
 */
using System.IO;
using System.Xml;

namespace PhonebookServer.HttpServer
{
    /// <summary>
    /// 局域网电话簿请求参数对象
    /// </summary>
    public class ContactsQuery
    {
        /// <summary>
        /// 应用ID
        /// </summary>
        public int AppId { get; set; }
        /// <summary>
        /// 由手机向服务器下载相关资源时，服务器返回的反馈标志
        /// </summary>
        public object Tag { get; set; }
        /// <summary>
        /// 启用转移的账号，默认为：*，转移所有账号下的数据
        /// </summary>
        public string Accounts { get; set; }
        /// <summary>
        /// 完全匹配查询，取值范围 [0, 1], 1:完全匹配; 0:非完全匹配
        /// </summary>
        public bool ExactSearch { get; set; }
        /// <summary>
        /// 当 ExactSearch 为 0 时有意义，Condition 所表示的查询条件描述
        /// </summary>
        public string Condition { get; set; }
        /// <summary>
        /// 当接收到 一个 HTTP 请求后， 服务器一次回复的联系人记录个数
        /// </summary>
        public int PageCount { get; set; }
        /// <summary>
        /// 服务器第几次回复数据
        /// </summary>
        public int PageNum { get; set; }
        /// <summary>
        /// 语言
        /// </summary>
        public string Language { get; set; }

        /// <summary>
        /// 局域网联系人请求参数解析
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        public static ContactsQuery Parse(string content)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                using (StreamWriter sw = new StreamWriter(ms))
                {
                    sw.Write(content);
                    sw.Flush();
                    // The StreamWriter encodes the string as UTF-8, and the stream is rewound to
                    // position 0 so that Load reads from the start.
                    ms.Seek(0, SeekOrigin.Begin);
                    XmlDocument doc = new XmlDocument();
                    // With no resolver set, Load fetches no external DTDs or entities that the
                    // text refers to.
                    doc.XmlResolver = null;
                    doc.Load(ms);
                    // Each lookup is relative to its parent, so the expected shape is message >
                    // head plus message > body > params. If any of them is missing, the lookup
                    // returns null and the next lookup throws NullReferenceException.
                    XmlNode message = doc.SelectSingleNode("message");
                    XmlNode head = message.SelectSingleNode("head");
                    XmlNode body = message.SelectSingleNode("body");
                    XmlNode envelope = body.SelectSingleNode("params");
                    var query = new ContactsQuery();
                    // If an element name repeats, the later value overwrites the earlier one.
                    foreach (XmlNode node in head.ChildNodes)
                    {
                        switch (node.Name)
                        {
                            case "appid":
                                // Empty elements are skipped and keep the default 0. Non-numeric
                                // text makes int.Parse throw FormatException, and a value beyond
                                // Int32 throws OverflowException.
                                if (node.InnerText != null && node.InnerText.Length > 0)
                                    query.AppId = int.Parse(node.InnerText);
                                break;
                            case "tag":
                                // Tag holds the raw text as a string, even though the property is
                                // typed as object.
                                query.Tag = node.InnerText;
                                break;
                            case "accounts":
                                query.Accounts = node.InnerText;
                                break;
                        }
                    }

                    foreach (XmlNode node in envelope.ChildNodes)
                    {
                        switch (node.Name)
                        {
                            case "exactsearch":
                                if (node.InnerText != null && node.InnerText.Length > 0)
                                    query.ExactSearch = int.Parse(node.InnerText) != 0;
                                break;
                            case "condition":
                                query.Condition = node.InnerText;
                                break;
                            case "pagecount":
                                if (node.InnerText != null && node.InnerText.Length > 0)
                                    query.PageCount = int.Parse(node.InnerText);
                                break;
                            case "pagenum":
                                if (node.InnerText != null && node.InnerText.Length > 0)
                                    query.PageNum = int.Parse(node.InnerText);
                                break;
                            case "language":
                                query.Language = node.InnerText;
                                break;
                        }
                    }
                    // Returning here still disposes the writer and then the memory stream through
                    // the enclosing using blocks.
                    return query;
                }
            }
        }
    }
}
