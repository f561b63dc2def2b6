/*
 * Keeps the list of known server URLs in an XML file under the application path. ServerUrl holds
 * one address, and ServerUrlList is a BindingList of them that is read and written through one
 * shared XmlSerializer. Read returns an empty list when the file is missing or cannot be
 * deserialized, so callers always get a list back. Write creates the folder when needed and
 * overwrites the file.
 */
using System;
using System.ComponentModel;
using System.Xml;
using System.Xml.Serialization;
using System.IO;

namespace PhonebookServer.Xml
{
    /// <summary>
    /// 服务器地址配置
    /// </summary>
    [Serializable]
    public class ServerUrl
    {
        public string Url { get; set; }

        public static string SrvUrlConfig 
        {
            // The path is rebuilt on each access from the application path plus a fixed subfolder
            // and file name.
            get { return Utils.NetworkUtil.GetAppPath() + "\\ServerUrl\\ServerUrl.xml"; } 
        }
    }

    [Serializable]
    public class ServerUrlList : BindingList<ServerUrl>
    {
        /// <summary>
        /// One static serializer is shared by Read and Write, so the costly XmlSerializer
        /// construction happens only once.
        /// </summary>
        public static XmlSerializer serializer = new XmlSerializer(typeof(ServerUrlList));

        /// <summary>
        /// 解析配置
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public static ServerUrlList Read(string file)
        {
            ServerUrlList list = null;
            if (File.Exists(file))
            {
                using (Stream s = File.OpenRead(file))
                {
                    try
                    {
                        list = (ServerUrlList)serializer.Deserialize(s);
                    }
                    catch
                    {
                        // Any deserialization error yields an empty list, so a later Write
                        // replaces the unreadable file with only the new entries.
                        list = new ServerUrlList();
                    }
                    
                }
            }
            else
            {
                list = new ServerUrlList();
            }
            return list;
        }

        /// <summary>
        /// 更新配置
        /// </summary>
        /// <param name="file"></param>
        public void Write(string file)
        {
            string dirName = Path.GetDirectoryName(file);
            if (!Directory.Exists(dirName))
            {
                Directory.CreateDirectory(dirName);
            }
            // FileMode.Create truncates an existing file, so afterward the file holds exactly the
            // current list.
            using (Stream s = File.Open(file, FileMode.Create))
            {
                serializer.Serialize(s, this);
            }
        } 
    }
}
