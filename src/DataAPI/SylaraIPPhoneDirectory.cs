using System;

namespace PhonebookServer.DataAPI
{
    /// <summary>
    /// One directory of the directory table, with its contacts and subdirectories. Pid is the id
    /// of the parent directory, 0 at the top level.
    /// </summary>
    [Serializable]
    public class SylaraIPPhoneDirectory
    {
        public int Id { get; set; }
        public int Pid { get; set; }
        public String Title { get; set; }
        public String Prompt { get; set; }
        public String CreateTime { get; set; }
        public DirectoryEntry[] DirectoryEntries { get; set; }
        public SylaraIPPhoneDirectoryList SubDirectorys { get; set; }
    }
}
