/*
 * Converts between phonebook data and XML. The path constructor loads a file, and the two
 * GetContacts overloads read it. One collects flat DirectoryEntry elements; the other rebuilds
 * Directory elements with nested Entry contacts, in the layout CreateAllDirectory writes. Static
 * builders produce the menu, directory and contact-list documents, take the directory tree from a
 * new PhonebookHandler where needed, and hand search results to QueryResponse. The instance
 * methods at the end parse an image request and build its reply for ImageHandler.
 */
using PhonebookServer.DataAPI;
using PhonebookServer.HttpServer;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace PhonebookServer.Utils
{
    class XmlUtils
    {
        /// <summary>
        /// A load failure is swallowed. The object is still built, holding an empty document whose
        /// DocumentElement is null, and the GetContacts overloads then find no matching nodes.
        /// </summary>
        public XmlUtils(string filePath)
        {
            xmlFile = filePath;
            xmlDoc = new XmlDocument();
            try
            {
                xmlDoc.Load(xmlFile);
            }
            catch { }
            if (xmlDoc != null)
                rootNode = xmlDoc.DocumentElement;
        }

        /// <summary>
        /// Enough for the builder and image methods, which never read xmlDoc. GetContacts needs the
        /// path constructor, because this one leaves xmlDoc null.
        /// </summary>
        public XmlUtils()
        { }

        string xmlFile = null;

        XmlDocument xmlDoc = null;

        XmlElement rootNode = null;

        /// <summary>
        /// Element names read by the first GetContacts overload. They are the same names
        /// CreateDirectoryEntries writes, so its output can be read back.
        /// </summary>
        private string mStrDirectoryEntry = "DirectoryEntry";
        private string mStrName = "Name";
        private string mStrTelephone = "Telephone";
        private string mStrMobile = "Mobile";
        private string mStrOther = "Other";
        private string mStrRing = "Ring";
        private string mStrGroup = "Group";

        #region 解析XML

        /// <summary>
        /// 获取联系人列表数据
        /// </summary>
        /// <returns></returns>
        public List<DirectoryEntry> GetContacts()
        {
            List<DirectoryEntry> contactList = new List<DirectoryEntry>();
            
            // The // prefix finds DirectoryEntry elements at any depth, not only directly under
            // the root.
            XmlNodeList directoryEntryList = xmlDoc.SelectNodes("//" + mStrDirectoryEntry);
            foreach (var item in directoryEntryList)
            {
                if (item is XmlNode)
                {
                    XmlNode node = (XmlNode)item;
                    if (node.ChildNodes == null || node.ChildNodes.Count < 0)
                        continue;
                    
                    DirectoryEntry entry = new DirectoryEntry();
                    // Children are matched by exact, case-sensitive name. Unknown children are
                    // ignored, and a repeated child overwrites the earlier value. A Ring that is
                    // not an integer makes int.Parse throw, which ends the whole read.
                    foreach (var nodeItem in node.ChildNodes)
                    {
                        XmlNode sonNode = (XmlNode)nodeItem;

                        if (sonNode.Name != null && sonNode.Name == mStrName) //Name
                            entry.Name = sonNode.InnerText;
                        if (sonNode.Name != null && sonNode.Name == mStrTelephone)  //Telephone
                            entry.Telephone = sonNode.InnerText;
                        if (sonNode.Name != null && sonNode.Name == mStrMobile)  //Mobile
                            entry.Mobile = sonNode.InnerText;
                        if (sonNode.Name != null && sonNode.Name == mStrOther)  //Other
                            entry.Other = sonNode.InnerText;
                        if (sonNode.Name != null && sonNode.Name == mStrRing)  //Ring
                            entry.Ring = int.Parse(sonNode.InnerText);
                        if (sonNode.Name != null && sonNode.Name == mStrGroup)  //Group
                            entry.Group = sonNode.InnerText;
                    }

                    // An element with no recognised children is still added, with default field
                    // values.
                    contactList.Add(entry);
                }
            }

            return contactList;
        }

        /// <summary>
        /// The flag is not read; the bool only separates this overload, which reads Directory
        /// elements with nested Entry contacts, as CreateAllDirectory writes them, from the one
        /// above.
        /// </summary>
        public SylaraIPPhoneDirectoryList GetContacts(bool IsRootDirectory)
        {
            SylaraIPPhoneDirectoryList directoryList = new SylaraIPPhoneDirectoryList();

            // Each Directory element becomes one SylaraIPPhoneDirectory, in document order. This
            // overload matches lowercase child names, unlike the capitalised ones the other
            // overload reads.
            XmlNodeList directoryNodes = xmlDoc.SelectNodes("//Directory");
            foreach (var item in directoryNodes)
            {
                if (item is XmlNode)
                {
                    XmlNode node = (XmlNode)item;
                    if (node.ChildNodes == null || node.ChildNodes.Count < 0)
                        continue;

                    SylaraIPPhoneDirectory directory = new SylaraIPPhoneDirectory();
                    List<DirectoryEntry> entries = new List<DirectoryEntry>();
                    foreach (var nodeItem in node.ChildNodes)
                    {
                        XmlNode sonNode = (XmlNode)nodeItem;

                        // id and pid are parsed as integers, so empty or non-numeric text throws
                        // FormatException.
                        if (sonNode.Name != null && sonNode.Name == "id")
                            directory.Id = int.Parse(sonNode.InnerText);
                        if (sonNode.Name != null && sonNode.Name == "pid")
                            directory.Pid = int.Parse(sonNode.InnerText);
                        if (sonNode.Name != null && sonNode.Name == "title")
                            directory.Title = sonNode.InnerText;
                        if (sonNode.Name != null && sonNode.Name == "prompt")
                            directory.Prompt = sonNode.InnerText;
                        // A new entry is built for every child, but it is added only when the
                        // child is an Entry element, so each Entry element gives exactly one
                        // contact.
                        DirectoryEntry contact = new DirectoryEntry();
                        if (sonNode.Name != null && sonNode.Name == "Entry")
                        {
                            foreach (var cn in sonNode.ChildNodes)
                            {
                                XmlNode son = (XmlNode)cn;
                                if (son.Name != null && son.Name == "id")
                                    contact.Id = int.Parse(son.InnerText);
                                if (son.Name != null && son.Name == "did")
                                    contact.Did = int.Parse(son.InnerText);
                                if (son.Name != null && son.Name == "name")
                                    contact.Name = son.InnerText;
                                if (son.Name != null && son.Name == "telephone")
                                    contact.Telephone = son.InnerText;
                                if (son.Name != null && son.Name == "mobile")
                                    contact.Mobile = son.InnerText;
                                if (son.Name != null && son.Name == "other")
                                    contact.Other = son.InnerText;
                                if (son.Name != null && son.Name == "ring")
                                    contact.Ring = int.Parse(son.InnerText);
                                if (son.Name != null && son.Name == "group")
                                    contact.Group = son.InnerText;
                            }

                            entries.Add(contact);
                        }
                        // The array is rebuilt after every child, so it ends up holding all
                        // Entry contacts found in this Directory, in document order.
                        directory.DirectoryEntries = entries.ToArray();
                    }
                    // A Directory that has children but no Entry among them gets an empty array.
                    // One with no children at all keeps the default DirectoryEntries value,
                    // because the assignment runs only inside the child loop.
                    directoryList.Add(directory);
                }
            }

            return directoryList;
        }
        #endregion

        #region 生成XML

        /// <summary>
        /// 创建根目录菜单menu
        /// </summary>
        /// <param name="phoneDirectory"></param>
        /// <returns></returns>
        public static XmlDocument CreateMenu(string srvUri, SylaraIPPhoneDirectory phoneDirectory)
        {
            // The title starts as No Contacts and keeps that value only when PhonebookHandler
            // returns no directory list; in that case the menu has no items.
            XmlDocument xmlDoc = new XmlDocument();
            XmlDeclaration xndec = xmlDoc.CreateXmlDeclaration("1.0", "UTF-8", null);
            xmlDoc.AppendChild(xndec);

            XmlElement rootElement = xmlDoc.CreateElement("SylaraIPPhoneMenu");
            xmlDoc.AppendChild(rootElement);

            XmlElement titleElement = xmlDoc.CreateElement("Title");
            titleElement.InnerText = "No Contacts";
            rootElement.AppendChild(titleElement);

            PhonebookHandler phoneHandler = new PhonebookHandler();
            SylaraIPPhoneDirectoryList directorys = phoneHandler.GetDirectorys();
            if (directorys != null)
            {
                // A null phoneDirectory asks for the root menu, with one item for each directory
                // in the returned list.
                if (phoneDirectory == null)
                {
                    titleElement.InnerText = "Root Menu";
                    foreach (SylaraIPPhoneDirectory directoryItem in directorys)
                    {
                        string type = FileType.CONTACTS;
                        // A directory that has subdirectories links to a MENU document, otherwise
                        // to a CONTACTS document. The type string becomes part of the item URL.
                        if (directoryItem.SubDirectorys != null && directoryItem.SubDirectorys.Count > 0)
                            type = FileType.MENU;
                        XmlElement node = CreateMenuItem(srvUri, xmlDoc, directoryItem.Prompt, type);
                        rootElement.AppendChild(node);
                    }
                }
                else
                {
                    if (phoneDirectory != null)
                    {
                        titleElement.InnerText = phoneDirectory.Prompt;

                        // For a chosen directory, its own contacts appear first as a single item
                        // named after its prompt, followed by one item for each subdirectory.
                        if (phoneDirectory.DirectoryEntries != null && phoneDirectory.DirectoryEntries.Length > 0)
                        {
                            XmlElement node = CreateMenuItem(srvUri, xmlDoc, phoneDirectory.Prompt, FileType.CONTACTS);
                            rootElement.AppendChild(node);
                        }

                        if (phoneDirectory.SubDirectorys != null && phoneDirectory.SubDirectorys.Count > 0)
                        {
                            foreach (SylaraIPPhoneDirectory directoryItem in phoneDirectory.SubDirectorys)
                            {
                                string type = FileType.CONTACTS;
                                if (directoryItem.SubDirectorys != null && directoryItem.SubDirectorys.Count > 0)
                                    type = FileType.MENU;
                                XmlElement node = CreateMenuItem(srvUri, xmlDoc, directoryItem.Prompt, type);
                                rootElement.AppendChild(node);
                            }
                        }
                    }
                }
            }

            return xmlDoc;
        }

        /// <summary>
        /// The URL is uri, then the prompt, an underscore, the type string and .xml, with nothing
        /// inserted between them. Example: prompt Sales with type string X appends Sales_X.xml to
        /// uri, so uri must already end with its own separator.
        /// </summary>
        static XmlElement CreateMenuItem(string uri, XmlDocument xmlDoc, string prompt, string type)
        {
            XmlElement root = xmlDoc.CreateElement("MenuItem");

            XmlElement nameElement = xmlDoc.CreateElement("Name");
            nameElement.InnerText = prompt;
            root.AppendChild(nameElement);

            XmlElement urlElement = xmlDoc.CreateElement("URL");
            urlElement.InnerText = uri + prompt + "_" + type + ".xml";
            root.AppendChild(urlElement);

            return root;
        }

        /// <summary>
        /// 创建联系人列表Xml
        /// </summary>
        /// <returns></returns>
        public static XmlDocument CreateContacts(ContactsQuery query, string ppt, List<DirectoryEntry> contacts)
        {
            // Produces one of three documents. A non-null query gives a search reply built by
            // QueryResponse. Otherwise, a null contacts list gives the directory whose prompt is
            // ppt, and a non-null list gives a flat PhoneBook of those contacts.
            XmlDocument xmlDoc = new XmlDocument();
            XmlDeclaration xndec = xmlDoc.CreateXmlDeclaration("1.0", "UTF-8", null);
            xmlDoc.AppendChild(xndec);

            PhonebookHandler phoneHandler = new PhonebookHandler();

            if (query != null) //搜索响应
            {
                // In this branch the query alone drives the search; ppt and contacts are not read.
                List<DirectoryEntry> results = phoneHandler.SearchContacts(query);
                XmlElement root = xmlDoc.CreateElement("message");
                xmlDoc.AppendChild(root);
                QueryResponse response = new QueryResponse(xmlDoc, results, query);
                response.CreateResponse(root);
            }
            else
            {
                if (contacts == null) //获取目录信息
                {
                    XmlElement rootElement = xmlDoc.CreateElement("SylaraIPPhoneDirectory");
                    xmlDoc.AppendChild(rootElement);

                    // Title and Prompt are added empty and filled only when a directory matches
                    // ppt. An unknown prompt therefore yields empty Title and Prompt elements and
                    // no entries.
                    XmlElement titleElement = xmlDoc.CreateElement("Title");
                    rootElement.AppendChild(titleElement);

                    XmlElement pptElement = xmlDoc.CreateElement("Prompt");
                    rootElement.AppendChild(pptElement);

                    SylaraIPPhoneDirectoryList directorys = phoneHandler.GetDirectorys();
                    if (directorys != null)
                    {
                        SylaraIPPhoneDirectory directory = SylaraIPPhoneDirectoryList.GetDirectoryByPrompt(ppt, directorys);
                        if (directory != null)
                        {
                            titleElement.InnerText = directory.Title;
                            pptElement.InnerText = directory.Prompt;
                            if (directory.DirectoryEntries != null && directory.DirectoryEntries.Length > 0)
                            {
                                CreateDirectoryEntries(xmlDoc, rootElement, directory.DirectoryEntries);
                            }
                        }
                    }
                }
                else //获取联系人列表
                {
                    XmlElement root = xmlDoc.CreateElement("PhoneBook");
                    xmlDoc.AppendChild(root);
                    // An empty list yields a PhoneBook root with no children.
                    CreateDirectoryEntries(xmlDoc, root, contacts.ToArray());
                }
            }

            return xmlDoc;
        }

        /// <summary>
        /// 创建完整的Xml返回数据
        /// </summary>
        /// <param name="directorylist"></param>
        /// <returns></returns>
        public static XmlDocument CreateAllDirectory(SylaraIPPhoneDirectoryList directorylist)
        {
            // Writes the whole list in the layout the bool GetContacts overload reads back: one
            // Directory element per item, holding id, pid, title, prompt and its Entry children.
            // Title and Prompt must be non-null, since ToString is called on each.
            XmlDocument xmlDoc = new XmlDocument();
            XmlDeclaration xndec = xmlDoc.CreateXmlDeclaration("1.0", "UTF-8", null);
            xmlDoc.AppendChild(xndec);
            XmlElement allElement = xmlDoc.CreateElement("AllDirectory");
            xmlDoc.AppendChild(allElement);
            foreach (var dir in directorylist)
            {
                XmlElement directoryElement = xmlDoc.CreateElement("Directory");
                allElement.AppendChild(directoryElement);
                CreateNode(xmlDoc, directoryElement, "id", dir.Id.ToString());
                CreateNode(xmlDoc, directoryElement, "pid", dir.Pid.ToString());
                CreateNode(xmlDoc, directoryElement, "title", dir.Title.ToString());
                CreateNode(xmlDoc, directoryElement, "prompt", dir.Prompt.ToString());
                if (dir.DirectoryEntries != null)
                {
                    foreach (var item in dir.DirectoryEntries)
                    {
                        XmlElement dirEntry = xmlDoc.CreateElement("Entry");
                        directoryElement.AppendChild(dirEntry);
                        CreateNode(xmlDoc, dirEntry, "id", item.Id.ToString());
                        CreateNode(xmlDoc, dirEntry, "did", item.Did.ToString());
                        CreateNode(xmlDoc, dirEntry, "name", item.Name);
                        CreateNode(xmlDoc, dirEntry, "telephone", item.Telephone);
                        CreateNode(xmlDoc, dirEntry, "mobile", item.Mobile);
                        CreateNode(xmlDoc, dirEntry, "other", item.Other);
                        // Ring is written with int.ToString, so the int.Parse in GetContacts(bool)
                        // reads it back unchanged.
                        CreateNode(xmlDoc, dirEntry, "ring", item.Ring.ToString());
                        CreateNode(xmlDoc, dirEntry, "group", item.Group);
                    }
                }
            }

            return xmlDoc;
        }

        static void CreateNode(XmlDocument xmlDoc, XmlNode parentNode, string name, string value)
        {
            // The third argument of CreateNode is the namespace URI; the elements have none.
            XmlNode node = xmlDoc.CreateNode(XmlNodeType.Element, name, null);
            // Assigning InnerText replaces any content the new element might have with a single
            // text value.
            node.InnerText = value;
            parentNode.AppendChild(node);
        }

        /// <summary>
        /// 创建联系人列表信息
        /// </summary>
        /// <param name="parent"></param>
        static void CreateDirectoryEntries(XmlDocument xmlDoc, XmlElement parent, DirectoryEntry[] directoryEntries)
        {
            // Name, Telephone and Ring are always written. Mobile, Other and Group are written
            // only when they contain non-blank text, so readers must treat those three as
            // optional.
            foreach (var item in directoryEntries)
            {
                XmlElement root = xmlDoc.CreateElement("DirectoryEntry");

                XmlElement nameElement = xmlDoc.CreateElement("Name");
                nameElement.InnerText = item.Name;
                root.AppendChild(nameElement);

                XmlElement phoneElement = xmlDoc.CreateElement("Telephone");
                phoneElement.InnerText = item.Telephone;
                root.AppendChild(phoneElement);

                if (item.Mobile != null && item.Mobile.Trim().Length > 0)
                {
                    XmlElement mobileElement = xmlDoc.CreateElement("Mobile");
                    mobileElement.InnerText = item.Mobile;
                    root.AppendChild(mobileElement);
                }

                if (item.Other != null && item.Other.Trim().Length > 0)
                {
                    XmlElement otherElement = xmlDoc.CreateElement("Other");
                    otherElement.InnerText = item.Other;
                    root.AppendChild(otherElement);
                }

                XmlElement ringElement = xmlDoc.CreateElement("Ring");
                ringElement.InnerText = item.Ring.ToString();
                root.AppendChild(ringElement);

                if (item.Group != null && item.Group.Trim().Length > 0)
                {
                    XmlElement groupElement = xmlDoc.CreateElement("Group");
                    groupElement.InnerText = item.Group;
                    root.AppendChild(groupElement);
                }

                parent.AppendChild(root);
            }
        } 
        #endregion

        #region 解析Fanvil Client POST发送的XML，生成联系人图片Xml

        /// <summary>
        /// ImageHandler calls this on the decoded request body. LoadXml throws on malformed text,
        /// and ParseRequest does not catch it, so the exception leaves the handler's constructor.
        /// </summary>
        public ImageRequest ParseImageRequest(string xml)
        {
            XmlDocument xmlObj = new XmlDocument();
            xmlObj.LoadXml(xml);

            XmlElement node = xmlObj.DocumentElement;
            ImageRequest request = new ImageRequest();

            // The // paths search the whole document, so each field takes the first matching
            // element wherever it sits. A missing element leaves that property null.
            request.Contact = node.SelectSingleNode("//user")?.InnerText;
            // imageType is required. A missing element passes null to Enum.Parse, which throws
            // ArgumentNullException, and a name that matches no member, compared case-sensitively,
            // throws ArgumentException.
            request.Type = (ImageType)Enum.Parse(typeof(ImageType), node.SelectSingleNode("//imageType")?.InnerText);
            request.Size = node.SelectSingleNode("//imageSize")?.InnerText;
            request.Context = node.SelectSingleNode("//imageContext")?.InnerText;
            request.Device = node.SelectSingleNode("//device")?.InnerText;
            request.Model = node.SelectSingleNode("//model")?.InnerText;
            request.Time = node.SelectSingleNode("//time")?.InnerText;
            return request;
        }

        public XmlDocument CreateImageResponse(bool result, string imgContext)
        {
            XmlDocument xmlDoc = new XmlDocument();
            // The declaration marks the document standalone="no".
            XmlDeclaration xndec = xmlDoc.CreateXmlDeclaration("1.0", "utf-8", "no");
            xmlDoc.AppendChild(xndec);

            XmlElement rootNode = xmlDoc.CreateElement("message");
            xmlDoc.AppendChild(rootNode);

            XmlElement head = xmlDoc.CreateElement("head");
            rootNode.AppendChild(head);

            XmlElement retCodeNode = xmlDoc.CreateElement("retcode");
            // Here 1 means success and 0 means failure, the reverse of the retcode QueryResponse
            // writes.
            retCodeNode.InnerText = result ? "1" : "0";
            head.AppendChild(retCodeNode);
            
            // The body with imageContext appears only for non-blank image text. Failures and
            // uploads therefore produce a message with a head only.
            if (imgContext != null && imgContext.Trim().Length > 0)
            {
                XmlElement bodyNode = xmlDoc.CreateElement("body");
                rootNode.AppendChild(bodyNode);

                XmlElement imgContextNode = xmlDoc.CreateElement("imageContext");
                imgContextNode.InnerText = imgContext;
                bodyNode.AppendChild(imgContextNode);
            }

            return xmlDoc;

        } 
        #endregion
    }
}
