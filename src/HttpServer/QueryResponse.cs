/*
 * Fills in the XML reply to a contact search. CreateResponse adds a head and a body, holding a
 * paramlist element, to the root it is given. It sets the head's return code from whether any
 * contacts were found, and when some were, it adds one bean element for each contact on the
 * requested page. Every element is created through the XmlDocument passed in at construction,
 * which must be the document that owns that root.
 */
using PhonebookServer.DataAPI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace PhonebookServer.HttpServer
{
    public class QueryResponse
    {
        /// <summary>
        /// Owner document for every element built here. Appending a node created by one document to
        /// a node of another document throws.
        /// </summary>
        XmlDocument _xmlDoc = null;

        /// <summary>
        /// The full, unpaged result list. It may be null, which CreateResponse treats the same as
        /// no results.
        /// </summary>
        List<DirectoryEntry> _contacts = null;

        ContactsQuery _query = null;

        public QueryResponse(XmlDocument xmlDoc, List<DirectoryEntry> contacts, ContactsQuery query)
        {
            _xmlDoc = xmlDoc;
            _contacts = contacts;
            _query = query;
        }

        /// <summary>
        /// Create Response Content
        /// </summary>
        /// <param name="root">Xml Root</param>
        public void CreateResponse(XmlNode root)
        {
            //head
            XmlElement head = CreateElement("head", null, null, null);
            root.AppendChild(head);
            //body
            XmlElement body = CreateElement("body", null, null, null);
            root.AppendChild(body);
            XmlElement list = CreateElement("paramlist", null, "type", "employeeList");
            body.AppendChild(list);

            // Null and empty lists both produce a failure head and an empty paramlist.
            bool result = _contacts != null && _contacts.Count > 0;
            CreateHead(head, result);

            //bean
            if (result)
                CreateBean(list);
        }

        void CreateBean(XmlElement parent)
        {
            // Pages count from 1: page n starts at PageCount*(n-1), and a PageNum of 0 or less is
            // treated as page 1. Example: PageCount 10 with PageNum 3 gives start 20.
            int start = _query.PageCount * (_query.PageNum - 1 >= 0 ? (_query.PageNum - 1) : 0);

            // end is clamped to the list size. With 25 contacts and PageCount 10, page 3 covers
            // indices 20 to 24. Page 4 gives start 30 against a clamped end of 25, so nothing is
            // added.
            int end = start + _query.PageCount;
            if (end > _contacts.Count)
            {
                end = _contacts.Count;
            }

            if (start >= end)
                return;

            for (int i = start; i < end; i++)
            {
                if (i >= _contacts.Count) break;

                DirectoryEntry contact = _contacts[i];
                // Every bean gets the same fixed set of children. Only phone, name, cellphone and
                // otherphone come from the contact; the rest are empty or fixed at 0.
                XmlElement bean = CreateElement("bean", null, null, null);

                //序号
                bean.AppendChild(CreateElement("staffid", "0", null, null));
                bean.AppendChild(CreateElement("staffaccount", "0", null, null));
                bean.AppendChild(CreateElement("staffno", null, null, null));
                bean.AppendChild(CreateElement("phone", contact.Telephone, null, null));
                bean.AppendChild(CreateElement("softphone", null, null, null));
                bean.AppendChild(CreateElement("name", contact.Name, null, null));
                bean.AppendChild(CreateElement("seatphone", null, null, null));
                bean.AppendChild(CreateElement("officephone", null, null, null));
                bean.AppendChild(CreateElement("homephone", null, null, null));
                bean.AppendChild(CreateElement("voip", null, null, null));
                bean.AppendChild(CreateElement("phs", null, null, null));
                bean.AppendChild(CreateElement("sex", "0", null, null)); //1整型
                bean.AppendChild(CreateElement("cellphone", contact.Mobile, null, null));
                bean.AppendChild(CreateElement("otherphone", contact.Other, null, null));
                bean.AppendChild(CreateElement("fax", null, null, null));
                bean.AppendChild(CreateElement("email", null, null, null));
                bean.AppendChild(CreateElement("addr", null, null, null));
                bean.AppendChild(CreateElement("shortphone", null, null, null));
                bean.AppendChild(CreateElement("originalshort", null, null, null));
                bean.AppendChild(CreateElement("title", null, null, null));  //1
                bean.AppendChild(CreateElement("department", null, null, null)); //1
                bean.AppendChild(CreateElement("imstate", "0", null, null)); //1整型

                parent.AppendChild(bean);
            }
        }

        /// <summary>
        /// The attribute is set only when both its name and value are given. Text is set only for a
        /// non-null value, so null produces an empty element such as staffno.
        /// </summary>
        XmlElement CreateElement(string name, string value, string attrName, string attrValue)
        {
            XmlElement element = _xmlDoc.CreateElement(name);
            if (attrName != null && attrValue != null)
                element.SetAttribute(attrName, attrValue);
            if (value != null)
                element.InnerText = value;

            return element;
        }

        void CreateHead(XmlElement parent, bool success)
        {
            // Here 0 means success and 1 means failure. This is the reverse of CreateImageResponse
            // in XmlUtils, where 1 means success.
            parent.AppendChild(CreateElement("retcode", (success ? 0 : 1).ToString(), null, null));
            // The text is the Chinese phrase for "operation succeeded" or "operation failed".
            parent.AppendChild(CreateElement("retcontext", success ? "操作成功" : "操作失败", null, null));
        }
    }
}
