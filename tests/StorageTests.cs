/*
 * Exercises the storage layer directly: the SQLite schema made by SQLiteManager.OnCreate,
 * PhonebookHandler's directory and contact operations, LogInfoHandler's log table, and the XML
 * export and re-import of a whole phone book. The constructor rebuilds an empty database before
 * each test. The AddDirectory and Contact helpers are also used by WebServerTests to seed its
 * data. Directories form a tree through Pid, with 0 as the root, and contacts belong to a
 * directory through Did. So the tests check that deleting a directory also removes its subtree and
 * its contacts.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Threading;
using PhonebookServer.DataAPI;
using PhonebookServer.Database;
using PhonebookServer.HttpServer;
using PhonebookServer.Utils;
using Xunit;

namespace PhonebookServer.Tests
{
    /// <summary>
    /// This shares the single database file, so it must not run at the same time as the other
    /// Database tests.
    /// </summary>
    [Collection("Database")]
    public class StorageTests
    {
        private readonly PhonebookHandler handler = new PhonebookHandler();

        public StorageTests()
        {
            // Every test therefore starts from an empty database, so ids start again from the
            // first value, as the export test relies on.
            TestDatabase.Create();
        }

        /// <summary>
        /// The handler methods take whole lists, and SubDirectorys uses the same list type, so this
        /// helper also builds nested trees.
        /// </summary>
        internal static SylaraIPPhoneDirectoryList List(params SylaraIPPhoneDirectory[] directories)
        {
            SylaraIPPhoneDirectoryList list = new SylaraIPPhoneDirectoryList();
            foreach (SylaraIPPhoneDirectory directory in directories)
                list.Add(directory);
            return list;
        }

        /// <summary>
        /// Adds a directory as the phone book page does and returns its id.
        /// </summary>
        internal static int AddDirectory(int pid, string prompt)
        {
            // A handler of its own lets static callers, such as WebServerTests' constructor, use
            // this helper.
            PhonebookHandler handler = new PhonebookHandler();
            Assert.True(handler.AddDirectorys(List(new SylaraIPPhoneDirectory { Pid = pid, Prompt = prompt })));
            // GetDirectorys(true) lists directories at every depth, so even a nested one like East
            // is found. A prompt identifies one directory because the handler refuses duplicate
            // prompts anywhere in the tree.
            return handler.GetDirectorys(true).Single(d => d.Prompt == prompt).Id;
        }

        internal static DirectoryEntry Contact(int did, string name, string telephone, string mobile = "")
        {
            // Blank fields are set to "" rather than left null, and every contact gets Ring 1.
            return new DirectoryEntry { Did = did, Name = name, Telephone = telephone, Mobile = mobile, Other = "", Ring = 1, Group = "" };
        }

        /// <summary>
        /// The caller owns the connection and disposes of it. SQLiteHelper only gets a command
        /// bound to it.
        /// </summary>
        private static SQLiteHelper Open(SQLiteConnection connection)
        {
            connection.Open();
            return new SQLiteHelper(new SQLiteCommand { Connection = connection });
        }

        [Fact]
        public void OnCreateMakesTheTablesWithTheirRulesAndMarksTheDatabaseInited()
        {
            using (SQLiteConnection connection = new SQLiteConnection(SQLiteConfig.CONN_STRING))
            {
                SQLiteHelper db = Open(connection);
                // sqlite_master describes the schema, and type='table' leaves out indexes and
                // views.
                List<string> tables = db.Select("SELECT name FROM sqlite_master WHERE type='table'").Rows.Cast<System.Data.DataRow>().Select(r => r["name"].ToString()).ToList();
                Assert.Contains("directory", tables);
                Assert.Contains("contacts", tables);
                Assert.Contains("log", tables);

                // The key counts itself up and create_time takes its default.
                db.Insert("directory", new Dictionary<string, object> { { "pid", 0 }, { "prompt", "A" } });
                db.Insert("directory", new Dictionary<string, object> { { "pid", 0 }, { "prompt", "B" } });
                System.Data.DataTable rows = db.Select("SELECT * FROM directory ORDER BY id");
                // The database has just been created empty, so the two inserts get ids 1 and 2 in
                // insertion order.
                Assert.Equal(new[] { "1", "2" }, rows.Rows.Cast<System.Data.DataRow>().Select(r => r["id"].ToString()));
                Assert.NotEqual("", rows.Rows[0]["create_time"].ToString());
                // A contact needs its telephone.
                Assert.ThrowsAny<Exception>(() => db.Insert("contacts", new Dictionary<string, object> { { "did", 1 }, { "name", "x" }, { "telephone", null }, { "ring", 0 } }));
            }

            // The flag that the next start reads, in the program's own settings file.
            KeyValueConfigurationCollection settings = TestDatabase.ProgramSettings();
            // Both values are stored as text: the flag as "true" and the version as "2".
            Assert.Equal("true", settings["DB_INITED"].Value);
            Assert.Equal("2", settings["DB_VER"].Value);

            // The settings are found beside the program, whatever the working directory.
            string folder = Directory.GetCurrentDirectory();
            // Create runs a second time with the working directory in the temp folder. The finally
            // block restores the old directory, because later tests build paths from it.
            Directory.SetCurrentDirectory(Path.GetTempPath());
            try
            {
                TestDatabase.Create();
            }
            finally
            {
                Directory.SetCurrentDirectory(folder);
            }
        }

        /// <summary>
        /// Read runs in a new AppDomain, where no list has been made before it.
        /// </summary>
        [Fact]
        public void ADirectoryListIsReadBeforeAnyListIsMade()
        {
            // The new domain reuses this domain's setup, so it loads the same assemblies, but it
            // shares none of their static state.
            AppDomain domain = AppDomain.CreateDomain("read", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                // Only the list's XML string crosses into the new domain, through SetData.
                domain.SetData("xml", List(new SylaraIPPhoneDirectory { Prompt = "Sales" }).Write());
                // DoCallBack runs the static method inside the new domain. A static target needs
                // no object to cross the domain boundary.
                domain.DoCallBack(ReadDirectoryList);
                Assert.Equal("Sales", domain.GetData("prompt"));
            }
            finally
            {
                // Unloading in the finally block frees the domain even when an assertion fails.
                AppDomain.Unload(domain);
            }
        }

        private static void ReadDirectoryList()
        {
            // The new domain parses the XML and hands back only the first directory's prompt, for
            // the assertion outside.
            AppDomain.CurrentDomain.SetData("prompt", SylaraIPPhoneDirectoryList.Read((string)AppDomain.CurrentDomain.GetData("xml"))[0].Prompt);
        }

        [Fact]
        public void DirectoriesAreAddedRenamedCountedAndDeletedWithTheirSubdirectoriesAndContacts()
        {
            // This builds the tree used below: Sales at the root, with East and West under it.
            int sales = AddDirectory(0, "Sales");
            int east = AddDirectory(sales, "East");
            AddDirectory(sales, "West");
            // A prompt is refused when any directory has it already, trimmed or not.
            Assert.False(handler.AddDirectorys(List(new SylaraIPPhoneDirectory { Pid = east, Prompt = " Sales " })));
            // So is a whole list when any directory in it, at any depth, has a prompt in use.
            Assert.False(handler.AddDirectorys(List(new SylaraIPPhoneDirectory { Prompt = "Support" }, new SylaraIPPhoneDirectory { Prompt = "West" })));
            // None of the refused calls adds anything, which is why the count below is still 3.
            Assert.False(handler.AddDirectorys(List(new SylaraIPPhoneDirectory { Prompt = "Support", SubDirectorys = List(new SylaraIPPhoneDirectory { Prompt = "East" }) })));

            // GetDirectorys() with no argument returns only top-level directories, with their
            // children filled into SubDirectorys.
            SylaraIPPhoneDirectory top = Assert.Single(handler.GetDirectorys());
            Assert.Equal("Sales", top.Prompt);
            Assert.Equal(new[] { "East", "West" }, top.SubDirectorys.Select(d => d.Prompt).OrderBy(p => p));
            // The static count covers all three directories. The instance count for Sales covers
            // only East and West, giving 2.
            Assert.Equal(3, PhonebookHandler.GetDirectoryCount());
            Assert.Equal(2, handler.GetDirectoryCount(sales));
            // The middle argument is an offset. Sales has two subdirectories, so starting at 1
            // leaves one.
            Assert.Equal(new[] { "Sales" }, handler.GetDirectoriesByPage(0, 0, 100).Select(d => d.Prompt));
            Assert.Single(handler.GetDirectoriesByPage(sales, 1, 100));

            // A rename is refused when a sibling has the name.
            SylaraIPPhoneDirectory eastDir = handler.FindDirectoryById(east, handler.GetDirectorys());
            eastDir.Prompt = "West";
            // West is a sibling under Sales, so renaming East to it is refused. North is free, so
            // that rename is accepted.
            Assert.False(handler.ModifyDirectorys(List(eastDir)));
            eastDir.Prompt = "North";
            Assert.True(handler.ModifyDirectorys(List(eastDir)));
            Assert.Equal("North", handler.FindDirectoryById(east, handler.GetDirectorys()).Prompt);
            // A new title keeps the directory's own prompt.
            eastDir.Title = "Eastern office";
            Assert.True(handler.ModifyDirectorys(List(eastDir)));
            Assert.Equal("Eastern office", handler.FindDirectoryById(east, handler.GetDirectorys()).Title);

            int other = AddDirectory(0, "Other");
            handler.AddContacts(new List<DirectoryEntry> { Contact(east, "Ann", "100"), Contact(other, "Bob", "200") });
            // Deleting Sales removes East, West and Ann, who is in East. Other and Bob stay.
            Assert.True(handler.DeleteDirectorys(new List<int> { sales }));
            Assert.Equal(new[] { "Other" }, handler.GetDirectorys(true).Select(d => d.Prompt));
            // GetContacts(0) returns contacts from every directory. Bob is in Other, not at the
            // root, and he is the only contact left.
            Assert.Equal(new[] { "Bob" }, handler.GetContacts(0).Select(c => c.Name));
        }

        [Fact]
        public void ContactsAreAddedPagedModifiedMovedAndDeleted()
        {
            int a = AddDirectory(0, "A");
            int b = AddDirectory(0, "B");
            handler.AddContacts(new List<DirectoryEntry> { Contact(a, "Ann", "100"), Contact(a, "Ben", "101"), Contact(a, "Cy", "102") });

            // Three contacts under A are counted the same by directory and in total, because B is
            // empty.
            Assert.Equal(3, handler.GetContactCount(a));
            Assert.Equal(3, PhonebookHandler.GetContactCount());
            Assert.Equal(2, handler.GetContacts(a, 0, 2).Count);
            // Offset 2 with a page size of 2 leaves only the third of the three contacts.
            Assert.Single(handler.GetContacts(a, 2, 2));
            // A directory with no contacts gives null, not an empty list.
            Assert.Null(handler.GetContacts(b));

            DirectoryEntry ben = handler.GetContacts(a).Single(c => c.Name == "Ben");
            ben.Name = "Benny";
            ben.Did = b;
            // ModifyContacts saves both the new name and the move to B. Fields the edit did not
            // touch, such as Telephone, stay as they were.
            Assert.True(handler.ModifyContacts(new List<DirectoryEntry> { ben }));
            DirectoryEntry moved = Assert.Single(handler.GetContacts(b));
            Assert.Equal("Benny", moved.Name);
            Assert.Equal("101", moved.Telephone);
            Assert.Equal(2, handler.GetContactCount(a));

            Assert.True(handler.DeleteContacts(new List<int> { moved.Id }));
            Assert.Equal(0, handler.GetContactCount(b));
            Assert.Equal(2, PhonebookHandler.GetContactCount());

            // As the grid compares a row before and after an edit; a new row's blank fields are null.
            DirectoryEntry row = Contact(a, "Dee", "103");
            row.Group = null;
            DirectoryEntry edited = row.Clone();
            // CompareContact answers whether the two differ. An untouched clone, null Group
            // included, gives false, and a changed name gives true.
            Assert.False(PhoneBookUtils.CompareContact(edited, row));
            edited.Name = "Dina";
            Assert.True(PhoneBookUtils.CompareContact(edited, row));
        }

        [Fact]
        public void SearchIsExactOnTheNumbersOrPartialOnEveryField()
        {
            int a = AddDirectory(0, "A");
            handler.AddContacts(new List<DirectoryEntry> { Contact(a, "Alice", "1001", "13900"), Contact(a, "Bob", "1002"), Contact(a, "Alicia", "2001") });

            // An exact search matches a whole Telephone or Mobile number, so "13900" finds Alice
            // through her mobile.
            Assert.Equal(new[] { "Bob" }, handler.SearchContacts(new ContactsQuery { ExactSearch = true, Condition = "1002" }).Select(c => c.Name));
            Assert.Equal(new[] { "Alice" }, handler.SearchContacts(new ContactsQuery { ExactSearch = true, Condition = "13900" }).Select(c => c.Name));
            // No number equals "100" exactly, so the result is null rather than an empty list.
            Assert.Null(handler.SearchContacts(new ContactsQuery { ExactSearch = true, Condition = "100" }));
            Assert.Equal(new[] { "Alice", "Alicia" }, handler.SearchContacts(new ContactsQuery { Condition = "lic" }).Select(c => c.Name).OrderBy(n => n));
            // A partial search on "100" finds Alice (1001) and Bob (1002) but not Alicia (2001).
            // The same kind of search on "lic" matches names.
            Assert.Equal(new[] { "Alice", "Bob" }, handler.SearchContacts(new ContactsQuery { Condition = "100" }).Select(c => c.Name).OrderBy(n => n));
        }

        [Fact]
        public void TheNewestDirectoryContactAndLogComeFirst()
        {
            int a = AddDirectory(0, "A");
            handler.AddContacts(new List<DirectoryEntry> { Contact(a, "Ann", "100") });
            LogInfoHandler.AddLog("MSG_ADD_CTT", "Ann");
            // The times are kept to the second.
            Thread.Sleep(1100);
            int b = AddDirectory(0, "B");
            handler.AddContacts(new List<DirectoryEntry> { Contact(b, "Ben", "101") });
            LogInfoHandler.AddLog("MSG_ADD_CTT", "Ben");

            Assert.Equal(b, handler.GetLastDirectory().Id);
            Assert.Equal("Ben", handler.GetLastContact().Name);
            // Logs come newest first, so Ben, logged after the pause, is listed before Ann.
            Assert.Equal(new[] { "Ben", "Ann" }, LogInfoHandler.GetLogInfos().Select(l => l.Parameter));
        }

        [Fact]
        public void LogsTakeARemarkAndAreDeleted()
        {
            // A log may be added with a null parameter.
            LogInfoHandler.AddLog("MSG_STOP_SERVER", null);
            LogInfoHandler.AddLog("MSG_DEL_CTT", "2");
            LogInfoHandler.AddLog("MSG_ADD_AUTH", null);
            List<LogInfo> logs = LogInfoHandler.GetLogInfos();
            Assert.Equal(3, logs.Count);

            LogInfo deleted = logs.Single(l => l.Action == "MSG_DEL_CTT");
            Assert.Equal("2", deleted.Parameter);
            LogInfo remarked = logs.Single(l => l.Action == "MSG_STOP_SERVER");
            remarked.Remark = "maintenance";
            // ModifyLog stores the remark on the log entry with that id.
            LogInfoHandler.ModifyLog(remarked);
            LogInfoHandler.DeleteLogs(new List<int> { deleted.Id });

            logs = LogInfoHandler.GetLogInfos();
            Assert.Equal(new[] { "MSG_ADD_AUTH", "MSG_STOP_SERVER" }, logs.Select(l => l.Action).OrderBy(x => x));
            Assert.Equal("maintenance", logs.Single(l => l.Id == remarked.Id).Remark);
            // A log whose remark was never set reads back as "", not null.
            Assert.Equal("", logs.Single(l => l.Action == "MSG_ADD_AUTH").Remark);

            LogInfoHandler.DeleteAllLogs();
            Assert.Empty(LogInfoHandler.GetLogInfos());
        }

        /// <summary>
        /// Gives one line per directory: id, parent id, prompt, then its contacts sorted, with null
        /// for an empty directory replaced by an empty list. For example, "1 0 Sales: Sam 300 139
        /// 1". Ids and list order are part of the comparison, so the import must recreate them
        /// exactly.
        /// </summary>
        private static List<string> Snapshot()
        {
            PhonebookHandler handler = new PhonebookHandler();
            return handler.GetDirectorys(true).Select(d => d.Id + " " + d.Pid + " " + d.Prompt + ": "
                + string.Join(", ", (handler.GetContacts(d.Id) ?? new List<DirectoryEntry>()).Select(c => c.Name + " " + c.Telephone + " " + c.Mobile + " " + c.Ring).OrderBy(c => c))).ToList();
        }

        [Fact]
        public void ADirectoryExportImportsBackIntoAnEmptyPhoneBook()
        {
            int sales = AddDirectory(0, "Sales");
            int east = AddDirectory(sales, "East");
            AddDirectory(0, "Empty");
            handler.AddContacts(new List<DirectoryEntry> { Contact(sales, "Sam", "300", "139"), Contact(east, "Eve", "301"), Contact(east, "Evan", "302") });
            List<string> exported = Snapshot();
            string file = Path.Combine(Path.GetTempPath(), "phonebook-export-" + Guid.NewGuid().ToString("N") + ".xml");

            // As the phone book page's ExportDir and then ImportDir.
            XmlUtils.CreateAllDirectory(handler.GetDirectorys(true)).Save(file);
            // Wiping the database here means the import lands in an empty phone book.
            TestDatabase.Create();
            // XmlUtils.GetContacts(true) reads the file back in the form that AddAllDirectorys
            // takes, and AddAllDirectorys reports success.
            Assert.True(new PhonebookHandler().AddAllDirectorys(new XmlUtils(file).GetContacts(true)));
            // The file is removed before the comparison, so a failed assertion does not leave it
            // behind.
            File.Delete(file);

            Assert.Equal(exported, Snapshot());
        }
    }
}
