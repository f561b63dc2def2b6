/*
 * Compares contacts in two ways. CompareContact reports whether any public property of
 * DirectoryEntry differs in its text value. ContactComparer treats two contacts as one when their
 * names match ignoring case and their telephones match exactly, as LINQ's Distinct needs.
 */
using PhonebookServer.DataAPI;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace PhonebookServer.Utils
{
    public class PhoneBookUtils
    {
        /// <summary>
        /// 校验两个联系人对象是否有差异
        /// </summary>
        /// <param name="newContact"></param>
        /// <param name="oldContact"></param>
        /// <returns>有差异返回true 相等或为空返回false</returns>
        public static bool CompareContact(DirectoryEntry newContact, DirectoryEntry oldContact)
        {
            // Returns false when either side is null, the same answer as for identical contacts.
            if (newContact == null || oldContact == null) return false;

            PropertyInfo[] properties = typeof(DirectoryEntry).GetProperties();
            for(int i = 0; i < properties.Length; i ++)
            {
                PropertyInfo property = properties[i];
                // A property holding null on a contact reads as null.
                string newValue = property.GetValue(newContact, null)?.ToString();
                string oldValue = property.GetValue(oldContact, null)?.ToString();

                // Example: Ring 2 against 3 compares "2" with "3", so the result is true, and null
                // against "" also counts as a difference.
                if (newValue != oldValue)
                {
                    return true;
                }
            }

            return false;
        }
    }

    /// <summary>
    /// 用于LINQ 去重操作
    /// </summary>
    public class ContactComparer : IEqualityComparer<DirectoryEntry>
    {
        public bool Equals(DirectoryEntry contact, DirectoryEntry entry)
        {
            return contact.Name.ToUpper() == entry.Name.ToUpper() && contact.Telephone == entry.Telephone;
        }

        public int GetHashCode(DirectoryEntry obj)
        {
            // Hashing only the upper-cased name keeps equal contacts on equal hashes. Same-name
            // contacts with other telephones share a hash, and Equals tells them apart. A null
            // Name throws here and in Equals.
            return obj.Name.ToUpper().GetHashCode();
        }
    }

}
