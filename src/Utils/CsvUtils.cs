/*
 * Loads contacts from a comma-separated file with one contact per line, in the field order name,
 * telephone, mobile, other, ring and group. A line is skipped unless it splits into exactly six
 * fields with an integer ring, so a header row drops out. A missing file yields null, and a file
 * with no valid lines yields an empty list.
 */
using PhonebookServer.DataAPI;
using System.Collections.Generic;
using System.IO;

namespace PhonebookServer.Utils
{
    public class CsvUtils
    {
        const char COMM_CSV_SEPERATOR = ',';

        private string _filePath = null;

        public CsvUtils(string filePath)
        {
            _filePath = filePath;
        }

        /// <summary>
        /// 获取联系人信息列表
        /// </summary>
        /// <returns></returns>
        public List<DirectoryEntry> GetContacts()
        {
            if (!File.Exists(_filePath)) return null;

            List<DirectoryEntry> contactList = new List<DirectoryEntry>();
            using (StreamReader fileReader = new StreamReader(_filePath))
            {
                while (!fileReader.EndOfStream)
                {
                    string recordStr = fileReader.ReadLine();
                    if (recordStr == null) continue;
                    // Quotes are removed rather than parsed, so a quoted field holding a comma
                    // splits into too many fields and its line is skipped. Example:
                    // "Ann",123,456,,2,Family becomes six fields with ring 2.
                    recordStr = recordStr.Replace("\"", "");
                    string[] contactInfoArr = recordStr.Split(COMM_CSV_SEPERATOR);
                    if (!IsValidContactInfos(contactInfoArr)) continue;

                    DirectoryEntry contactEntry = new DirectoryEntry();
                    contactEntry.Name = contactInfoArr[0];
                    contactEntry.Telephone = contactInfoArr[1];
                    contactEntry.Mobile = contactInfoArr[2];
                    contactEntry.Other = contactInfoArr[3];
                    // This cannot throw, because IsValidContactInfos has already parsed the same
                    // field with TryParse.
                    contactEntry.Ring = int.Parse(contactInfoArr[4]);
                    contactEntry.Group = contactInfoArr[5];
                    contactList.Add(contactEntry);
                }
            }

            return contactList;
        }

        /// <summary>
        /// 检查联系人信息是否合法
        /// </summary>
        /// <param name="contactInfoArr"></param>
        /// <returns></returns>
        private bool IsValidContactInfos(string[] contactInfoArr)
        {
            if (contactInfoArr == null || contactInfoArr.Length == 0) return false;
            if (contactInfoArr.Length != 6) return false;

            int ringValue = 0;
            return int.TryParse(contactInfoArr[4], out ringValue);
        }
    }
}
