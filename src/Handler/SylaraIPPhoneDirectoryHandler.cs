/*
 * Provides the directory operations and delegates all of them to one PhonebookHandler created with
 * the instance. It checks names and converts ids before passing them on, and it flattens a
 * directory tree into a list so the descendants can be counted. Paged results are packed as JSON
 * inside a CmdResponse that carries a status code.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using PhonebookServer.DataAPI;
using Newtonsoft.Json;
using PhonebookServer.DataAPI.NamedPipesInterface;

namespace PhonebookServer.Handler
{
    public class SylaraIPPhoneDirectoryHandler
    {
        public const int PAGE_ENTITIES = 100;
        private PhonebookServer.DataAPI.PhonebookHandler _pBookHandler = null;

        public SylaraIPPhoneDirectoryHandler()
        {
            _pBookHandler = new PhonebookServer.DataAPI.PhonebookHandler();
        }

        /// <summary>
        /// Counts every descendant at all depths, not only direct children, and gives 0 when the
        /// directory is not found.
        /// </summary>
        public int CountSubDirectories(int dirId)
        {
            PhonebookServer.DataAPI.SylaraIPPhoneDirectoryList dirList = this.GetAllSubDirectories(dirId);
            return dirList == null ? 0 : dirList.Count;
        }

        /// <summary>
        /// Returns null rather than an empty list when there are no directories or dirId is not
        /// found at any depth; the directory dirId itself is never included.
        /// </summary>
        public PhonebookServer.DataAPI.SylaraIPPhoneDirectoryList GetAllSubDirectories(int dirId)
        {
            PhonebookServer.DataAPI.SylaraIPPhoneDirectoryList dirList = _pBookHandler.GetDirectorys();
            if (dirList == null || dirList.Count == 0) return null;

            SylaraIPPhoneDirectory rootDir = _pBookHandler.FindDirectoryById(dirId, dirList);
            if (rootDir == null) return null;

            SylaraIPPhoneDirectoryList subDirList = new SylaraIPPhoneDirectoryList();
            this.GetSubDirectories(rootDir.SubDirectorys, subDirList);
            return subDirList;
        }

        /// <summary>
        /// Pre-order: each directory is added before its own children. For example, A with child B,
        /// followed by C, gives A, B, C.
        /// </summary>
        private void GetSubDirectories(SylaraIPPhoneDirectoryList dirList, SylaraIPPhoneDirectoryList result)
        {
            if (dirList == null || dirList.Count == 0) return;

            foreach (SylaraIPPhoneDirectory dir in dirList)
            {
                result.Add(dir);
                GetSubDirectories(dir.SubDirectorys, result);
            }
        }

        public bool AddDirectory(int pId, string dirName)
        {
            // Blank or whitespace-only names are refused, but an accepted name is stored
            // untrimmed.
            if (dirName == null || dirName.Trim().Length == 0) return false;

            SylaraIPPhoneDirectory dir = new SylaraIPPhoneDirectory();
            dir.Pid = pId;
            dir.Prompt = dirName;
            SylaraIPPhoneDirectoryList dirList = new SylaraIPPhoneDirectoryList();
            dirList.Add(dir);
            return _pBookHandler.AddDirectorys(dirList);
        }

        public bool UpdateDirectory(int dirId, string newDirName)
        {
            if (newDirName == null || newDirName.Trim().Length == 0) return false;

            // Loads the whole tree to find dirId, then sends back that same object with only
            // Prompt changed.
            SylaraIPPhoneDirectory dir = _pBookHandler.FindDirectoryById(dirId, _pBookHandler.GetDirectorys());
            if (dir != null)
            {
                dir.Prompt = newDirName;
                SylaraIPPhoneDirectoryList dirList = new SylaraIPPhoneDirectoryList();
                dirList.Add(dir);
                return _pBookHandler.ModifyDirectorys(dirList);
            }
            return false;
        }

        public bool RemoveDirectories(List<Object> idList)
        {
            if (idList == null || idList.Count == 0) return false;

            List<int> ids = new List<int>();
            // Each element must be a string holding an integer: a boxed int makes this cast throw
            // InvalidCastException, and a non-numeric string makes int.Parse throw.
            foreach (string id in idList)
            {
                ids.Add(int.Parse(id));
            }
            return _pBookHandler.DeleteDirectorys(ids);
        }

        public string GetDirectoriesByPage(int page, int dirId)
        {
            // page is zero-based: page 2 starts at index 200 and asks for up to 100 entries.
            int beginIndex = page * PAGE_ENTITIES;
            PhonebookServer.DataAPI.SylaraIPPhoneDirectoryList dirList = _pBookHandler.GetDirectoriesByPage(dirId, beginIndex, PAGE_ENTITIES);
            // An empty page, including one past the end, is reported as status 500 with empty
            // data.
            if (dirList != null && dirList.Count > 0)
            {
                // The total count is fetched only when the page has items, and it is sent next to
                // the page so the client can work out paging.
                int totalCount = _pBookHandler.GetDirectoryCount(dirId);
                Tuple<int, SylaraIPPhoneDirectoryList> dirTuple = new Tuple<int, SylaraIPPhoneDirectoryList>(totalCount, dirList);
                // The tuple is serialised on its own first and then embedded as RespData, so the
                // payload is JSON text nested inside the response JSON; Json.NET writes the
                // tuple's values as Item1 and Item2.
                string subDirListStr = JsonConvert.SerializeObject(dirTuple);
                return JsonConvert.SerializeObject(new CmdResponse { StatusCode = 200, RespData = subDirListStr });
            }
            else return JsonConvert.SerializeObject(new CmdResponse { StatusCode = 500, RespData = "" });
        }
    }
}
