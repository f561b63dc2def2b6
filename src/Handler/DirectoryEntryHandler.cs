using System.Collections.Generic;
using Newtonsoft.Json;
using PhonebookServer.DataAPI;
using PhonebookServer.DataAPI.NamedPipesInterface;

namespace PhonebookServer.Handler
{
    /// <summary>
    /// Wraps PhonebookHandler. Methods take JSON text or ids and return a bool or a JSON
    /// CmdResponse.
    /// </summary>
    public class DirectoryEntryHandler
    {
        /// <summary>
        /// Page size. Page n starts at offset n * 100, so page 2 covers entries 200 to 299.
        /// </summary>
        public const int PAGE_ENTITIES = 100;
        private PhonebookHandler _pBookHandler = null;

        public DirectoryEntryHandler()
        {
            _pBookHandler = new PhonebookHandler();
        }

        /// <summary>
        /// Add one or many new directory entries and returns whether they were stored
        /// </summary>
        public bool AddDirectories(string args)
        {
            // Blank input is rejected before deserializing. JSON "null" or "[]" also ends in false
            // through the count check.
            if (args == null || args.Trim().Length == 0)
                return false;

            List<PhonebookServer.DataAPI.DirectoryEntry> newEntries
                = JsonConvert.DeserializeObject<List<PhonebookServer.DataAPI.DirectoryEntry>>(args);

            if (newEntries != null && newEntries.Count > 0)
            {
                return _pBookHandler.AddContacts(newEntries);
            }

            return false;
        }

        /// <summary>
        /// Counts all contacts from all sub directories of passed one
        /// </summary>
        public int CountAllContacts(int dirId)
        {
            SylaraIPPhoneDirectoryHandler sylaraIPPhoneDirectoryHandler = new SylaraIPPhoneDirectoryHandler();
            SylaraIPPhoneDirectoryList fanviLst = sylaraIPPhoneDirectoryHandler.GetAllSubDirectories(dirId);
            // No subdirectories gives 0. Directories with a null or empty contact list add nothing
            // to the sum.
            if (fanviLst == null || fanviLst.Count == 0)
                return 0;

            int count = 0;
            foreach (SylaraIPPhoneDirectory directory in fanviLst)
            {
                List<PhonebookServer.DataAPI.DirectoryEntry> entriesList
                    = _pBookHandler.GetContacts(directory.Id);

                if (entriesList == null || entriesList.Count == 0)
                    continue;

                count += entriesList.Count;
            }
            
            return count;
        }

        /// <summary>
        /// Updates a list of directory entries already in the database
        /// </summary>
        public bool UpdateDirectories(string args)
        {
            if (args == null || args.Trim().Length == 0)
                return false;

            List<PhonebookServer.DataAPI.DirectoryEntry> entriesList
                = JsonConvert.DeserializeObject<List<PhonebookServer.DataAPI.DirectoryEntry>>(args);

            if (entriesList != null && entriesList.Count > 0)
            {
                return _pBookHandler.ModifyContacts(entriesList);
            }

            return false;
        }

        /// <summary>
        /// Removes a list of directory entries already in the database
        /// </summary>
        public bool RemoveDirectories(List<object> idList)
        {
            if (idList == null || idList.Count == 0)
                return false;

            List<int> uIdList = new List<int>();
            // Every element must be a string holding an integer. Other element types fail the
            // cast, and non-numeric text makes int.Parse throw.
            foreach(string id in idList)
            {
                uIdList.Add(int.Parse(id));
            }
            
            return _pBookHandler.DeleteContacts(uIdList);
        }

        /// <summary>
        /// Provides an page of a list of directory entries belonging to one directory 
        /// </summary>
        public string GetDirectoriesByPage(int page, int dirId)
        {
            // Directory id 0 is never queried and always gets the 500 response.
            if (dirId != 0)
            {
                int pageOffset = page * PAGE_ENTITIES;
                // get the entries list
                List<PhonebookServer.DataAPI.DirectoryEntry> entriesList
                    = _pBookHandler.GetContacts(dirId, pageOffset, PAGE_ENTITIES);
                // A null list means failure. An empty list is still a 200 with its count.
                if (entriesList != null)
                {
                    // get the total number of entries
                    int contactCount = _pBookHandler.GetContactCount(dirId);
                    
                    // put the entries in the response
                    string respData = JsonConvert.SerializeObject(new { count = contactCount, list = entriesList });
                    // respData is serialized separately, so RespData carries JSON text as a string
                    // inside the outer JSON.
                    return JsonConvert.SerializeObject(new CmdResponse
                    {
                        StatusCode = 200,
                        RespData = respData
                    });
                }
            }

            // Returned both for dirId 0 and for a null contact list, with empty RespData.
            return JsonConvert.SerializeObject(new CmdResponse
            {
                StatusCode = 500,
                // empty response
                RespData = ""
            });
        }
    }
}
