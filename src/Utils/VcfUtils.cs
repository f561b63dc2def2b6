/*
 * Reads contacts from a vCard file by skipping to each BEGIN:VCARD line and then reading property
 * lines until END:VCARD or end of file. N, NOTE, TITLE and TEL values are copied onto one
 * DirectoryEntry per card. Every card yields an entry even if none of its lines matched, and a
 * missing file yields null.
 */
using PhonebookServer.DataAPI;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace PhonebookServer.Utils
{
    public class VcfUtils
    {
        const string VCF_NAME = "N";
        const string VCF_OTHER = "NOTE";
        const string VCF_GROUP = "TITLE";
        /// <summary>
        /// A TEL property, with or without a group and parameters, is a phone line, for example
        /// "TEL;TYPE=CELL" or "TEL;WORK;VOICE"; "EMAIL;TYPE=WORK" is not.
        /// </summary>
        const string VCF_TELEPHONE = @"(^|\.)TEL(;|$)";

        private string _filePath = null;

        public VcfUtils(string filePath)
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
                    // Only an exact "BEGIN:VCARD" line starts a card, and anything between cards
                    // is ignored.
                    if (recordStr != "BEGIN:VCARD") continue;

                    DirectoryEntry entry = new DirectoryEntry();
                    string entryStr = "";
                    // A card cut off by the end of the file is still added with whatever was read.
                    while ((entryStr = fileReader.ReadLine()) != null && entryStr != "END:VCARD")
                    {
                        string[] contactInfoArr = entryStr.Split(new char[] { ':' }, System.StringSplitOptions.RemoveEmptyEntries);
                        if (contactInfoArr == null || contactInfoArr.Length == 0) continue;
                        // A line whose value holds a colon splits into more than two parts and is
                        // skipped. So is a line with an empty value such as "NOTE:".
                        if (contactInfoArr.Length != 2) continue;

                        if (Regex.IsMatch(contactInfoArr[0].Trim(), VCF_TELEPHONE))
                        {
                            // Each TEL line overwrites the one before, so with TEL;CELL:111 then
                            // TEL;WORK:222, both Telephone and Mobile end up 222.
                            entry.Telephone = contactInfoArr[1];
                            entry.Mobile = contactInfoArr[1];
                            continue;
                        }

                        // Names must match exactly, so parameters as in "N;CHARSET=UTF-8" or a
                        // group prefix prevent a match. The N value is kept raw, such as
                        // "Doe;John;;;".
                        switch (contactInfoArr[0].Trim())
                        {
                            case VCF_NAME:
                                entry.Name = contactInfoArr[1];
                                break;
                            case VCF_OTHER:
                                entry.Other = contactInfoArr[1];
                                break;
                            case VCF_GROUP:
                                entry.Group = contactInfoArr[1];
                                break;
                        }
                    }

                    contactList.Add(entry);
                }
            }

            return contactList;
        }
    }
}
