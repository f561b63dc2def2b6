/*
 * Provides a bindable list of directories that converts itself to and from UTF-8 XML through one
 * static XmlSerializer and can search a directory tree by prompt. Read turns an XML string into a
 * list, Write does the reverse, and GetDirectoryByPrompt walks nested SubDirectorys depth first.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace PhonebookServer.DataAPI
{
    [Serializable]
    public class SylaraIPPhoneDirectoryList : BindingList<SylaraIPPhoneDirectory>
    {
        /// <summary>
        /// Shared by all lists; made with the type and again by every constructor call.
        /// </summary>
        private static XmlSerializer serializer = new XmlSerializer(typeof(SylaraIPPhoneDirectoryList));

        public SylaraIPPhoneDirectoryList()
        {
            serializer = new XmlSerializer(typeof(SylaraIPPhoneDirectoryList));
        }

        /// <summary>
        /// Returns null for a null string; malformed XML makes Deserialize throw.
        /// </summary>
        public static SylaraIPPhoneDirectoryList Read(string stream)
        {
            SylaraIPPhoneDirectoryList directoryList = null;
            if (stream != null)
            {
                using (MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(stream)))
                {
                    directoryList = (SylaraIPPhoneDirectoryList) serializer.Deserialize(ms);
                }
            }
            return directoryList;
        }

        /// <summary>
        /// Depth first: a directory is compared before its children, and the first match in list
        /// order wins, so with a repeated prompt the earliest one is returned.
        /// </summary>
        public static SylaraIPPhoneDirectory GetDirectoryByPrompt(string prompt, SylaraIPPhoneDirectoryList directoryList)
        {
            if (directoryList == null) return null;

            foreach (SylaraIPPhoneDirectory dir in directoryList)
            {
                if (dir.Prompt == prompt) return dir;

                if (dir.SubDirectorys != null && dir.SubDirectorys.Count > 0)
                {
                    SylaraIPPhoneDirectory d = GetDirectoryByPrompt(prompt, dir.SubDirectorys);
                    if (d != null) return d;
                }
            }
            return null;
        }

        /// <summary>
        /// Produces the UTF-8 XML text that Read accepts.
        /// </summary>
        public string Write()
        {
            using (MemoryStream stream = new MemoryStream())
            {
                serializer.Serialize(stream, this);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }
    }
}
