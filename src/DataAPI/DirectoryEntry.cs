using System;

namespace PhonebookServer.DataAPI
{
    /// <summary>
    /// One contact of the contacts table. Did is the id of the directory that holds it.
    /// </summary>
    [Serializable]
    public class DirectoryEntry
    {
        public int Id { get; set; }
        public int Did { get; set; }
        public String Name { get; set; }
        public String Telephone { get; set; }
        public String Mobile { get; set; }
        public String Other { get; set; }
        public int Ring { get; set; }
        public String Group { get; set; }
        public String CreateTime { get; set; }

        public DirectoryEntry Clone()
        {
            return (DirectoryEntry)this.MemberwiseClone();
        }
    }
}
