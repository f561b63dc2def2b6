/*
 * Reads and writes a phone directory tree and its contacts in a password-protected SQLite database
 * with two tables, directory and contacts. Directories form a tree through pid, with 0 marking a
 * top-level row, and contacts belong to a directory through did. Every public method opens its own
 * connection, sets the password, opens it, runs its SQL through SQLiteHelper or
 * SelectWithParameters, and closes it. Reads rebuild objects with DataToDirectorys, which also
 * loads each directory's contacts; SortOut then nests them by pid. Recursive adds insert a
 * directory, read back its id, stamp that id into the children's Pid or Did, and recurse.
 */
using PhonebookServer.Database;
using PhonebookServer.HttpServer;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;

namespace PhonebookServer.DataAPI
{
    public class PhonebookHandler
    {

        public PhonebookHandler()
        {

        }

        /// <summary>
        /// 添加分机键盘数据目录
        /// </summary>
        /// <param name="directorys"></param>
        /// <returns></returns>
        public bool AddDirectorys(SylaraIPPhoneDirectoryList directorys)
        {
            using (SQLiteConnection connection = new SQLiteConnection(SQLiteConfig.CONN_STRING))
            using (SQLiteCommand cmd = new SQLiteCommand())
            {
                // The password must be set before Open so the encrypted file can be read; every
                // method here repeats this pair in the same order.
                connection.SetPassword(SQLiteConfig.DB_PWD);
                connection.Open();
                cmd.Connection = connection;
                SQLiteHelper db = new SQLiteHelper(cmd);
                // Checked over the whole tree before anything is written, so a prompt clash found
                // here returns false with nothing inserted.
                if (PromptInUse(cmd, directorys))
                    return false;

                foreach (SylaraIPPhoneDirectory directory in directorys)
                {
                    //添加父目录数据(子目录)
                    Dictionary<string, object> fields = new Dictionary<string, object>();
                    fields["pid"] = directory.Pid;
                    fields["title"] = directory.Title;
                    // Prompts are stored trimmed, and every lookup below uses the trimmed value; a
                    // null Prompt throws here.
                    fields["prompt"] = directory.Prompt.Trim();

                    // Still needed after PromptInUse for duplicates within the same call: two
                    // siblings both with prompt "1" pass the pre-check, the first is inserted, and
                    // the second then finds it and returns false.
                    DataTable dt = SelectWithParameters(cmd, "select * from directory where prompt=@prompt", new SQLiteParameter("@prompt", directory.Prompt.Trim()));
                    if (null != dt && dt.Rows.Count > 0)
                        return false;

                    // No id is written, so the database assigns it, which is why the new row's id
                    // is read back below.
                    db.Insert("directory", fields);

                    if (directory.DirectoryEntries != null || directory.SubDirectorys != null)
                    {
                        // Finds the row just inserted by pid, title and prompt, newest create_time
                        // first; a null title is matched as an empty string.
                        DataTable directoryTable = SelectWithParameters(cmd, "SELECT id FROM directory WHERE pid=" + directory.Pid + " AND title=@title AND prompt=@prompt ORDER BY create_time DESC;",
                            new SQLiteParameter("@title", directory.Title ?? string.Empty), new SQLiteParameter("@prompt", directory.Prompt.Trim()));
                        int id = 0;
                        if (directoryTable.Rows.Count > 0)
                        {
                            foreach (DataRow row in directoryTable.Rows)
                            {
                                // Only the first row, the newest one, is used.
                                id = int.Parse(row["id"].ToString());
                                break;
                            }
                        }

                        // If the lookup found nothing, id stays 0 and neither entries nor
                        // subdirectories are written.
                        if (id > 0)
                        {
                            //添加键盘数据
                            if (directory.DirectoryEntries != null && directory.DirectoryEntries.Length > 0)
                            {
                                foreach (DirectoryEntry contacts in directory.DirectoryEntries)
                                {
                                    // Writes the new id into the caller's entry objects, so they
                                    // end up carrying the stored directory id.
                                    contacts.Did = id;
                                }

                                // AddContacts opens its own connection and transaction, separate
                                // from this one.
                                AddContacts(directory.DirectoryEntries.ToList());
                            }

                            //添加子目录数据
                            if (directory.SubDirectorys != null)
                            {
                                foreach (SylaraIPPhoneDirectory subDirectory in directory.SubDirectorys)
                                {
                                    // Children take the new id as their parent before the
                                    // recursive call inserts them.
                                    subDirectory.Pid = id;
                                }
                                // The recursive call reruns the prompt checks for this subtree and
                                // opens another connection; its result does not change the true
                                // returned here.
                                AddDirectorys(directory.SubDirectorys);
                            }
                        }
                    }
                }
                connection.Close();
            }
            // An empty list also returns true.
            return true;
        }

        /// <summary>
        /// True when a directory of the list, or of their subdirectories at any depth, has a prompt
        /// that is in use, so that AddDirectorys adds all of them or none.
        /// </summary>
        private static bool PromptInUse(SQLiteCommand cmd, SylaraIPPhoneDirectoryList directorys)
        {
            foreach (SylaraIPPhoneDirectory directory in directorys)
            {
                DataTable dt = SelectWithParameters(cmd, "select * from directory where prompt=@prompt", new SQLiteParameter("@prompt", directory.Prompt.Trim()));
                // Depth-first: a directory's own prompt is checked before its subtree. The lookup
                // ignores pid, so a prompt used anywhere in the table counts.
                if (dt.Rows.Count > 0 || (directory.SubDirectorys != null && PromptInUse(cmd, directory.SubDirectorys)))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// 添加分机键盘数据目录
        /// </summary>
        /// <param name="directorys"></param>
        /// <returns></returns>
        public bool AddAllDirectorys(SylaraIPPhoneDirectoryList directorys)
        {
            using (SQLiteConnection connection = new SQLiteConnection(SQLiteConfig.CONN_STRING))
            using (SQLiteCommand cmd = new SQLiteCommand())
            {
                connection.SetPassword(SQLiteConfig.DB_PWD);
                connection.Open();
                cmd.Connection = connection;
                SQLiteHelper db = new SQLiteHelper(cmd);

                foreach (SylaraIPPhoneDirectory directory in directorys)
                {
                    //添加父目录数据(子目录)
                    Dictionary<string, object> fields = new Dictionary<string, object>();
                    // Unlike AddDirectorys, the caller's id is written, so the row keeps the id it
                    // arrives with.
                    fields["id"] = directory.Id;
                    fields["pid"] = directory.Pid;
                    fields["title"] = directory.Title;
                    fields["prompt"] = directory.Prompt.Trim();

                    // Clashes are checked only among rows with the same pid, and there is no
                    // up-front pass. A clash on the third item returns false after the first two
                    // were inserted.
                    DataTable dt = SelectWithParameters(cmd, string.Format("select * from directory where pid={0} and prompt=@prompt", directory.Pid), new SQLiteParameter("@prompt", directory.Prompt.Trim()));
                    if (null != dt && dt.Rows.Count > 0)
                        return false;

                    db.Insert("directory", fields);

                    if (directory.DirectoryEntries != null || directory.SubDirectorys != null)
                    {
                        // Same read-back as in AddDirectorys. Here the id is used even when it is
                        // 0.
                        DataTable directoryTable = SelectWithParameters(cmd, "SELECT id FROM directory WHERE pid=" + directory.Pid + " AND title=@title AND prompt=@prompt ORDER BY create_time DESC;",
                            new SQLiteParameter("@title", directory.Title ?? string.Empty), new SQLiteParameter("@prompt", directory.Prompt.Trim()));
                        int id = 0;
                        if (directoryTable.Rows.Count > 0)
                        {
                            foreach (DataRow row in directoryTable.Rows)
                            {
                                id = int.Parse(row["id"].ToString());
                                break;
                            }
                        }

                        //添加键盘数据
                        if (directory.DirectoryEntries != null && directory.DirectoryEntries.Length > 0)
                        {
                            // Entries are written with the Did they already carry; it is not
                            // restamped from the read-back id.
                            AddContacts(directory.DirectoryEntries.ToList());
                        }

                        //添加子目录数据
                        if (directory.SubDirectorys != null)
                        {
                            foreach (SylaraIPPhoneDirectory subDirectory in directory.SubDirectorys)
                            {
                                // Subdirectories go through AddDirectorys, so they get
                                // database-assigned ids and the table-wide prompt check rather
                                // than keeping their own ids.
                                subDirectory.Pid = id;
                            }
                            AddDirectorys(directory.SubDirectorys);
                        }
                    }
                }
                connection.Close();
            }
            return true;
        }

        /// <summary>
        /// 添加联系人
        /// </summary>
        /// <param name="contacts"></param>
        /// <returns></returns>
        public bool AddContacts(List<DirectoryEntry> contacts)
        {
            using (SQLiteConnection connection = new SQLiteConnection(SQLiteConfig.CONN_STRING))
            using (SQLiteCommand cmd = new SQLiteCommand())
            {
                connection.SetPassword(SQLiteConfig.DB_PWD);
                connection.Open();
                cmd.Connection = connection;
                SQLiteHelper db = new SQLiteHelper(cmd);

                // All inserts share one transaction, committed after the loop; an empty list
                // commits nothing and still returns true.
                db.BeginTransaction();
                foreach (DirectoryEntry contact in contacts)
                {
                    Dictionary<string, object> fields = new Dictionary<string, object>();
                    // did must already hold the owning directory's id; AddDirectorys stamps it
                    // before calling here.
                    fields["did"] = contact.Did;
                    fields["name"] = contact.Name;
                    fields["telephone"] = contact.Telephone;
                    fields["mobile"] = contact.Mobile;
                    fields["other"] = contact.Other;
                    fields["ring"] = contact.Ring;
                    fields["grp"] = contact.Group;

                    db.Insert("contacts", fields);
                }
                db.Commit();
                connection.Close();
            }
            return true;
        }

        /// <summary>
        /// 根据目录ID查详细信息
        /// </summary>
        /// <param name="id"></param>
        /// <param name="directoryList"></param>
        /// <returns></returns>
        public SylaraIPPhoneDirectory FindDirectoryById(int id, SylaraIPPhoneDirectoryList directoryList)
        {
            // A null list, as GetDirectorys returns for an empty table, finds nothing.
            if (directoryList == null) return null;
            // Depth-first, preorder: each directory is compared before its subtree, and the first
            // match is returned. In [1 with children [4, 5], 2], a search for 5 visits 1, 4, 5 and
            // stops.
            foreach (SylaraIPPhoneDirectory directory in directoryList)
            {
                if (directory.Id == id)
                    return directory;

                if (directory.SubDirectorys != null)
                {
                    SylaraIPPhoneDirectory info = FindDirectoryById(id, directory.SubDirectorys);
                    if (info != null)
                        return info;
                }
            }
            return null;
        }

        /// <summary>
        /// 删除分机键盘数据目录
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        public bool DeleteDirectorys(List<int> ids)
        {
            // The whole tree is loaded once, and requested ids are resolved against it rather than
            // the table. Only directories reachable from a pid 0 root through SortOut can be
            // found.
            SylaraIPPhoneDirectoryList list = GetDirectorys();
            foreach (int id in ids)
            {
                // An id not found in the tree is skipped without error.
                SylaraIPPhoneDirectory directory = FindDirectoryById(id, list);
                if (directory != null)
                {
                    List<int> directoryIds = new List<int>();
                    // Collects the directory and all its descendants, parent first. Directory 5
                    // with children 7 and 9, where 9 has child 12, gives [5, 7, 9, 12].
                    GetDirectoryId(directoryIds, directory);

                    using (SQLiteConnection connection = new SQLiteConnection(SQLiteConfig.CONN_STRING))
                    using (SQLiteCommand cmd = new SQLiteCommand())
                    {
                        connection.SetPassword(SQLiteConfig.DB_PWD);
                        connection.Open();
                        cmd.Connection = connection;
                        SQLiteHelper db = new SQLiteHelper(cmd);

                        // Each id's contacts are removed and then its directory row, with a fresh
                        // connection per requested id and no transaction.
                        foreach (int _id in directoryIds)
                        {
                            db.Execute("DELETE FROM contacts WHERE did=" + _id + ";");
                            // When a listed id is also inside another listed subtree, the stale
                            // tree finds it again, and the repeated deletes match no rows.
                            db.Execute("DELETE FROM directory WHERE id=" + _id + ";");
                        }
                        connection.Close();
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// 获取该目录及其子目录的ID
        /// </summary>
        /// <param name="ids"></param>
        /// <param name="directory"></param>
        private void GetDirectoryId(List<int> ids, SylaraIPPhoneDirectory directory)
        {
            // Added before recursing, so a parent always precedes its descendants in the list.
            ids.Add(directory.Id);
            if (directory.SubDirectorys != null)
            {
                foreach (SylaraIPPhoneDirectory _directory in directory.SubDirectorys)
                {
                    GetDirectoryId(ids, _directory);
                }
            }

        }

        /// <summary>
        /// 删除联系人
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        public bool DeleteContacts(List<int> ids)
        {
            using (SQLiteConnection connection = new SQLiteConnection(SQLiteConfig.CONN_STRING))
            using (SQLiteCommand cmd = new SQLiteCommand())
            {
                connection.SetPassword(SQLiteConfig.DB_PWD);
                connection.Open();
                cmd.Connection = connection;
                SQLiteHelper db = new SQLiteHelper(cmd);

                // One transaction covers all deletes; ids matching no row delete nothing, and the
                // result is true either way.
                db.BeginTransaction();
                foreach (int id in ids)
                {
                    db.Execute("DELETE FROM contacts WHERE id=" + id + ";");
                }
                db.Commit();
                connection.Close();
            }
            return true;
        }

        /// <summary>
        /// 修改分机键盘数据目录
        /// </summary>
        /// <param name="directorys"></param>
        /// <returns></returns>
        public bool ModifyDirectorys(SylaraIPPhoneDirectoryList directorys)
        {
            DataTable dt = null;
            using (SQLiteConnection connection = new SQLiteConnection(SQLiteConfig.CONN_STRING))
            using (SQLiteCommand cmd = new SQLiteCommand())
            {
                connection.SetPassword(SQLiteConfig.DB_PWD);
                connection.Open();
                cmd.Connection = connection;
                SQLiteHelper db = new SQLiteHelper(cmd);

                db.BeginTransaction();

                // One transaction covers all updates and is committed only after every directory
                // passed the clash check.
                foreach (SylaraIPPhoneDirectory directory in directorys)
                {
                    Dictionary<string, object> fields_set = new Dictionary<string, object>();
                    fields_set["title"] = directory.Title;
                    fields_set["prompt"] = directory.Prompt;

                    Dictionary<string, object> fields_where = new Dictionary<string, object>();
                    // Rows are matched by id; pid is not in the set fields, so a directory keeps
                    // its parent.
                    fields_where["id"] = directory.Id;

                    // Siblings are found through the caller's Pid, so that value must equal the
                    // stored parent for the check to compare the right rows.
                    dt = SelectWithParameters(cmd, string.Format("select * from directory where pid={0} and prompt=@prompt", directory.Pid), new SQLiteParameter("@prompt", directory.Prompt.Trim()));
                    // A row with the same trimmed prompt under the same pid but a different id
                    // rejects the call. Renaming directory 4 under pid 2 to prompt "3" fails if
                    // row 6 under pid 2 already has "3"; row 4 itself never counts.
                    if (null != dt && dt.Rows.Cast<DataRow>().Any(row => int.Parse(row["id"].ToString()) != directory.Id))
                        return false;

                    db.Update("directory", fields_set, fields_where);
                }
                db.Commit();
                connection.Close();
            }
            return true;
        }

        /// <summary>
        /// 修改联系人
        /// </summary>
        /// <param name="contacts"></param>
        /// <returns></returns>
        public bool ModifyContacts(List<DirectoryEntry> contacts)
        {
            using (SQLiteConnection connection = new SQLiteConnection(SQLiteConfig.CONN_STRING))
            using (SQLiteCommand cmd = new SQLiteCommand())
            {
                connection.SetPassword(SQLiteConfig.DB_PWD);
                connection.Open();
                cmd.Connection = connection;
                SQLiteHelper db = new SQLiteHelper(cmd);

                db.BeginTransaction();
                foreach (DirectoryEntry contact in contacts)
                {
                    Dictionary<string, object> fields_set = new Dictionary<string, object>();
                    fields_set["name"] = contact.Name;
                    fields_set["telephone"] = contact.Telephone;
                    fields_set["mobile"] = contact.Mobile;
                    fields_set["other"] = contact.Other;
                    fields_set["ring"] = contact.Ring;
                    fields_set["grp"] = contact.Group;
                    // did is among the updated fields, so changing it moves the contact to another
                    // directory.
                    fields_set["did"] = contact.Did;

                    Dictionary<string, object> fields_where = new Dictionary<string, object>();
                    // Rows are matched by the contact's id.
                    fields_where["id"] = contact.Id;

                    db.Update("contacts", fields_set, fields_where);
                }
                db.Commit();
                connection.Close();
            }
            return true;
        }

        /// <summary>
        /// 获取分机联系人数据
        /// </summary>
        /// <returns></returns>
        public SylaraIPPhoneDirectoryList GetDirectorys()
        {
            SylaraIPPhoneDirectoryList list = null;
            using (SQLiteConnection connection = new SQLiteConnection(SQLiteConfig.CONN_STRING))
            using (SQLiteCommand cmd = new SQLiteCommand())
            {
                connection.SetPassword(SQLiteConfig.DB_PWD);
                connection.Open();
                cmd.Connection = connection;
                SQLiteHelper db = new SQLiteHelper(cmd);

                // Every directory row is loaded, with its contacts, before nesting.
                DataTable directoryTable = db.Select("SELECT * FROM directory;");
                // An empty table returns null, not an empty list.
                if (directoryTable.Rows.Count > 0)
                {
                    List<SylaraIPPhoneDirectory> _list = DataToDirectorys(directoryTable);
                    // Only rows with pid 0 appear at the top; others are reachable only through
                    // their parents.
                    list = SortOut(_list);
                }
                connection.Close();
            }
            return list;
        }

        public SylaraIPPhoneDirectoryList GetDirectorys(bool IsAll)
        {
            SylaraIPPhoneDirectoryList list = null;
            using (SQLiteConnection connection = new SQLiteConnection(SQLiteConfig.CONN_STRING))
            using (SQLiteCommand cmd = new SQLiteCommand())
            {
                connection.SetPassword(SQLiteConfig.DB_PWD);
                connection.Open();
                cmd.Connection = connection;
                SQLiteHelper db = new SQLiteHelper(cmd);

                DataTable directoryTable = db.Select("SELECT * FROM directory;");
                if (directoryTable.Rows.Count > 0)
                {
                    List<SylaraIPPhoneDirectory> _list = DataToDirectorys(directoryTable);
                    // This overload yields every directory flat, in table order, with
                    // SubDirectorys left unset.
                    list = SortOut(_list, IsAll);
                }
                connection.Close();
            }
            return list;
        }

        private List<SylaraIPPhoneDirectory> DataToDirectorys(DataTable dataTable)
        {
            List<SylaraIPPhoneDirectory> list = new List<SylaraIPPhoneDirectory>();
            foreach (DataRow row in dataTable.Rows)
            {
                SylaraIPPhoneDirectory directory = new SylaraIPPhoneDirectory();
                // Values are parsed from their text form; a NULL or non-numeric id or pid throws.
                directory.Id = int.Parse(row["id"].ToString());
                directory.Pid = int.Parse(row["pid"].ToString());
                directory.Title = row["title"].ToString();
                directory.Prompt = row["prompt"].ToString();
                directory.CreateTime = row["create_time"].ToString();

                // Each row costs one more query on its own connection, so n directories open n
                // further connections. GetContacts treats 0 as every contact, so a row with id 0
                // would receive all contacts.
                List<DirectoryEntry> contacts = GetContacts(directory.Id);
                // GetContacts returns null when there are no rows, so DirectoryEntries stays null
                // for an empty directory.
                if (contacts != null)
                {
                    directory.DirectoryEntries = contacts.ToArray();
                }

                list.Add(directory);
            }
            return list;
        }

        private SylaraIPPhoneDirectoryList SortOut(List<SylaraIPPhoneDirectory> directoryList)
        {
            // Pairs every row with every other: each directory collects, in table order, the rows
            // whose Pid equals its Id. The child objects are the same instances as in the flat
            // list.
            foreach (SylaraIPPhoneDirectory directory in directoryList)
            {
                foreach (SylaraIPPhoneDirectory _directory in directoryList)
                {
                    if (directory.Id == _directory.Pid)
                    {
                        if (directory.SubDirectorys == null)
                        {
                            directory.SubDirectorys = new SylaraIPPhoneDirectoryList();
                        }
                        directory.SubDirectorys.Add(_directory);
                    }
                }
            }

            // Rows (1, pid 0), (2, pid 1) and (3, pid 2) give [1], with 1 holding [2] and 2
            // holding [3]. A row whose pid names a missing directory appears nowhere.
            SylaraIPPhoneDirectoryList list = new SylaraIPPhoneDirectoryList();
            foreach (SylaraIPPhoneDirectory directory in directoryList)
            {
                if (directory.Pid == 0)
                {
                    list.Add(directory);
                }
            }
            return list;
        }

        private SylaraIPPhoneDirectoryList SortOut(List<SylaraIPPhoneDirectory> directoryList, bool IsAll)
        {
            // Copies the flat list into the list type without nesting.
            SylaraIPPhoneDirectoryList list = new SylaraIPPhoneDirectoryList();
            foreach (SylaraIPPhoneDirectory directory in directoryList)
            {
                list.Add(directory);
            }
            return list;
        }

        /// <summary>
        /// 获取联系人
        /// </summary>
        /// <returns></returns>
        public List<DirectoryEntry> GetContacts(int did)
        {
            List<DirectoryEntry> list = null;
            using (SQLiteConnection connection = new SQLiteConnection(SQLiteConfig.CONN_STRING))
            using (SQLiteCommand cmd = new SQLiteCommand())
            {
                connection.SetPassword(SQLiteConfig.DB_PWD);
                connection.Open();
                cmd.Connection = connection;
                SQLiteHelper db = new SQLiteHelper(cmd);

                string sql = "SELECT * FROM contacts WHERE did=" + did + ";";
                // A did of 0 returns every contact, not those without a directory.
                if (did == 0)
                    sql = "SELECT * FROM contacts";

                DataTable contactsTable = db.Select(sql);
                // An empty result leaves list null, so callers get null rather than an empty list.
                if (contactsTable.Rows.Count > 0)
                {
                    list = DataToContacts(contactsTable);
                }
                connection.Close();
            }
            return list;
        }

        /// <summary>
        /// 搜索联系人
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        public List<DirectoryEntry> SearchContacts(ContactsQuery query)
        {
            List<DirectoryEntry> list = null;
            using (SQLiteConnection connection = new SQLiteConnection(SQLiteConfig.CONN_STRING))
            using (SQLiteCommand cmd = new SQLiteCommand())
            {
                connection.SetPassword(SQLiteConfig.DB_PWD);
                connection.Open();
                cmd.Connection = connection;
                SQLiteHelper db = new SQLiteHelper(cmd);

                string whereSql = null;
                SQLiteParameter parameter = null;
                // An exact search matches the condition against any of the three number columns
                // and keeps at most one row; a null condition becomes an empty string.
                if (query.ExactSearch)
                {
                    whereSql = "WHERE telephone=@condition OR mobile=@condition OR other=@condition LIMIT 0, 1";
                    parameter = new SQLiteParameter("@condition", query.Condition ?? string.Empty);
                }
                else
                {
                    whereSql = "WHERE name LIKE @condition"
                    + " OR telephone LIKE @condition"
                    + " OR mobile LIKE @condition"
                    + " OR other LIKE @condition"
                    + " OR ring LIKE @condition"
                    + " OR grp LIKE @condition";
                    // A fuzzy search wraps the condition in %, so it matches a substring in any of
                    // six columns. SQLite LIKE ignores ASCII case, and a % or _ inside the
                    // condition acts as a wildcard. A null condition gives "%%", which matches any
                    // non-null value.
                    parameter = new SQLiteParameter("@condition", "%" + query.Condition + "%");
                }

                // The one parameter serves every @condition placeholder in the statement.
                DataTable contactsTable = SelectWithParameters(cmd, "SELECT * FROM contacts " + whereSql + ";", parameter);
                if (contactsTable.Rows.Count > 0)
                {
                    list = DataToContacts(contactsTable);
                }
                connection.Close();
            }
            return list;
        }

        /// <summary>
        /// 数据转为DirectoryEntry对象
        /// </summary>
        /// <param name="dataTable">联系人数据</param>
        /// <returns></returns>
        private List<DirectoryEntry> DataToContacts(DataTable dataTable)
        {
            List<DirectoryEntry> list = new List<DirectoryEntry>();
            foreach (DataRow row in dataTable.Rows)
            {
                DirectoryEntry info = new DirectoryEntry();
                info.Id = int.Parse(row["id"].ToString());
                info.Did = int.Parse(row["did"].ToString());
                info.Name = row["name"].ToString();
                info.Telephone = row["telephone"].ToString();
                info.Mobile = row["mobile"].ToString();
                info.Other = row["other"].ToString();
                // ring must hold integer text, otherwise int.Parse throws.
                info.Ring = int.Parse(row["ring"].ToString());
                info.Group = row["grp"].ToString();
                info.CreateTime = row["create_time"].ToString();

                list.Add(info);
            }
            return list;
        }

        /// <summary>
        /// 获取最后一个创建的分机目录
        /// </summary>
        /// <returns></returns>
        public SylaraIPPhoneDirectory GetLastDirectory()
        {
            SylaraIPPhoneDirectory directory = null;
            using (SQLiteConnection connection = new SQLiteConnection(SQLiteConfig.CONN_STRING))
            using (SQLiteCommand cmd = new SQLiteCommand())
            {
                connection.SetPassword(SQLiteConfig.DB_PWD);
                connection.Open();
                cmd.Connection = connection;
                SQLiteHelper db = new SQLiteHelper(cmd);

                // The newest row by create_time; on equal times SQLite's row choice decides.
                DataTable directoryTable = db.Select("SELECT * FROM directory ORDER BY create_time DESC LIMIT 0, 1;");
                if (directoryTable.Rows.Count > 0)
                {
                    List<SylaraIPPhoneDirectory> _list = DataToDirectorys(directoryTable);
                    // Null on an empty table; the returned directory also carries its contacts,
                    // but not its subdirectories.
                    if (_list.Count > 0)
                        directory = _list[0];
                }
                connection.Close();
            }
            return directory;
        }

        /// <summary>
        /// 获取最后一个创建的联系人
        /// </summary>
        /// <returns></returns>
        public DirectoryEntry GetLastContact()
        {
            DirectoryEntry dEntry = null;
            using (SQLiteConnection connection = new SQLiteConnection(SQLiteConfig.CONN_STRING))
            using (SQLiteCommand cmd = new SQLiteCommand())
            {
                connection.SetPassword(SQLiteConfig.DB_PWD);
                connection.Open();
                cmd.Connection = connection;
                SQLiteHelper db = new SQLiteHelper(cmd);

                // Same choice of newest row as GetLastDirectory, for contacts.
                DataTable contactsTable = db.Select("SELECT * FROM contacts ORDER BY create_time DESC LIMIT 0, 1;");
                if (contactsTable.Rows.Count > 0)
                {
                    List<DirectoryEntry> _list = DataToContacts(contactsTable);
                    if (_list.Count > 0)
                        dEntry = _list[0];
                }
                connection.Close();
            }
            return dEntry;
        }

        /// <summary>
        /// 获取目录总数
        /// </summary>
        /// <returns></returns>
        public static int GetDirectoryCount()
        {
            int count = 0;
            using (SQLiteConnection connection = new SQLiteConnection(SQLiteConfig.CONN_STRING))
            using (SQLiteCommand cmd = new SQLiteCommand())
            {
                connection.SetPassword(SQLiteConfig.DB_PWD);
                connection.Open();
                cmd.Connection = connection;
                SQLiteHelper db = new SQLiteHelper(cmd);

                // Counts by loading every row and counting in memory; an empty table gives 0.
                DataTable directoryTable = db.Select("SELECT * FROM directory;");
                if (directoryTable.Rows.Count > 0)
                {
                    count = directoryTable.Rows.Count;
                }
                connection.Close();
            }
            return count;
        }

        /// <summary>
        /// 获取联系人总数
        /// </summary>
        /// <returns></returns>
        public static int GetContactCount()
        {
            int count = 0;
            using (SQLiteConnection connection = new SQLiteConnection(SQLiteConfig.CONN_STRING))
            using (SQLiteCommand cmd = new SQLiteCommand())
            {
                connection.SetPassword(SQLiteConfig.DB_PWD);
                connection.Open();
                cmd.Connection = connection;
                SQLiteHelper db = new SQLiteHelper(cmd);

                // Loads every contact row and counts it in memory.
                DataTable contactsTable = db.Select("SELECT * FROM contacts;");
                if (contactsTable.Rows.Count > 0)
                {
                    count = contactsTable.Rows.Count;
                }
                connection.Close();
            }
            return count;
        }

        /// <summary>
        /// 分页读取联系人
        /// </summary>
        /// <param name="did"></param>
        /// <param name="start"></param>
        /// <param name="limit"></param>
        /// <returns></returns>
        public List<DirectoryEntry> GetContacts(int did, int start, int limit)
        {
            List<DirectoryEntry> list = null;
            using (SQLiteConnection connection = new SQLiteConnection(SQLiteConfig.CONN_STRING))
            using (SQLiteCommand cmd = new SQLiteCommand())
            {
                connection.SetPassword(SQLiteConfig.DB_PWD);
                connection.Open();
                cmd.Connection = connection;
                SQLiteHelper db = new SQLiteHelper(cmd);

                // start is a row offset and limit a row count, newest first: start 20 and limit 10
                // give the 21st to 30th newest contacts of that directory. A page past the end
                // yields null.
                string sql = "SELECT * FROM contacts WHERE did=" + did + " ORDER BY create_time DESC Limit " + start + ", " + limit + ";";
                DataTable contactsTable = db.Select(sql);
                if (contactsTable.Rows.Count > 0)
                {
                    list = DataToContacts(contactsTable);
                }
                connection.Close();
            }
            return list;
        }

        /// <summary>
        /// 获取目录下联系人总数
        /// </summary>
        /// <param name="dirId"></param>
        /// <returns></returns>
        public int GetContactCount(int dirId)
        {
            int count = 0;
            using (SQLiteConnection connection = new SQLiteConnection(SQLiteConfig.CONN_STRING))
            using (SQLiteCommand cmd = new SQLiteCommand())
            {
                connection.SetPassword(SQLiteConfig.DB_PWD);
                connection.Open();
                cmd.Connection = connection;
                // Counts only the contacts directly in that directory, not those in its
                // subdirectories.
                string sql = "SELECT * FROM contacts WHERE did=" + dirId + ";";
                SQLiteHelper db = new SQLiteHelper(cmd);
                DataTable contactsTable = db.Select(sql);
                if (contactsTable.Rows.Count > 0)
                {
                    count = contactsTable.Rows.Count;
                }
                connection.Close();
            }
            return count;
        }

        /// <summary>
        /// 获取子目录总数
        /// </summary>
        /// <param name="dirId"></param>
        /// <returns></returns>
        public int GetDirectoryCount(int dirId)
        {
            int count = 0;
            using (SQLiteConnection connection = new SQLiteConnection(SQLiteConfig.CONN_STRING))
            using (SQLiteCommand cmd = new SQLiteCommand())
            {
                connection.SetPassword(SQLiteConfig.DB_PWD);
                connection.Open();
                cmd.Connection = connection;
                SQLiteHelper db = new SQLiteHelper(cmd);
                // Only direct children are counted; dirId 0 counts top-level directories.
                DataTable directoryTable = db.Select("SELECT * FROM directory WHERE pid=" + dirId + ";");
                if (directoryTable.Rows.Count > 0)
                {
                    count = directoryTable.Rows.Count;
                }
                connection.Close();
            }
            return count;
        }

        /// <summary>
        /// 分页读取目录
        /// </summary>
        /// <param name="dirId"></param>
        /// <param name="start"></param>
        /// <param name="limit"></param>
        /// <returns></returns>
        public SylaraIPPhoneDirectoryList GetDirectoriesByPage(int dirId, int start, int limit)
        {
            SylaraIPPhoneDirectoryList list = null;
            using (SQLiteConnection connection = new SQLiteConnection(SQLiteConfig.CONN_STRING))
            using (SQLiteCommand cmd = new SQLiteCommand())
            {
                connection.SetPassword(SQLiteConfig.DB_PWD);
                connection.Open();
                cmd.Connection = connection;
                // Pages the direct children of dirId, newest first, with the same offset and count
                // rule as the paged GetContacts; dirId 0 pages the top level.
                string sql = "SELECT * FROM directory WHERE pid=" + dirId + " ORDER BY create_time DESC Limit " + start + ", " + limit + ";";
                SQLiteHelper db = new SQLiteHelper(cmd);
                DataTable directoryTable = db.Select(sql);
                if (directoryTable.Rows.Count > 0)
                {
                    list = new SylaraIPPhoneDirectoryList();
                    // Each directory carries its contacts, but SubDirectorys is not filled.
                    List<SylaraIPPhoneDirectory> _list = DataToDirectorys(directoryTable);
                    foreach(SylaraIPPhoneDirectory f in _list)
                    {
                        list.Add(f);
                    }
                }
                connection.Close();
            }
            return list;
        }

        /// <summary>
        /// 带参数查询
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="sql"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        private static DataTable SelectWithParameters(SQLiteCommand cmd, string sql, params SQLiteParameter[] parameters)
        {
            // The command object is shared with the caller's other queries, so its text is
            // overwritten here.
            cmd.CommandText = sql;
            // Cleared before adding so parameters from an earlier call on the same command do not
            // linger.
            cmd.Parameters.Clear();
            cmd.Parameters.AddRange(parameters);
            DataTable table = new DataTable();
            SQLiteDataAdapter adapter = new SQLiteDataAdapter(cmd);
            adapter.Fill(table);
            // Cleared again so later SQLiteHelper calls on this command run without these
            // parameters attached.
            cmd.Parameters.Clear();
            return table;
        }
    }
}
