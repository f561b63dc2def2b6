// Stand-in for System.Data.SQLite, whose served build loads a paid add-on on SetPassword and
// ChangePassword and throws. These classes hand on to Microsoft.Data.Sqlite (with the system's
// libsqlite3, or on Windows the sqlite3.dll that Stubs.csproj copies). Passwords are taken and ignored: the database file stays unencrypted. As in
// System.Data.SQLite, connections are not pooled, so Close ends what a connection left open.
using System;
using Microsoft.Data.Sqlite;

namespace System.Data.SQLite
{
    public class SQLiteConnection : SqliteConnection
    {
        public SQLiteConnection()
        {
        }

        public SQLiteConnection(string connectionString) : base(connectionString)
        {
        }

        public override string ConnectionString
        {
            get { return base.ConnectionString; }
            set { base.ConnectionString = new SqliteConnectionStringBuilder(value) { Pooling = false }.ToString(); }
        }

        public void SetPassword(string password)
        {
        }

        public void ChangePassword(string newPassword)
        {
        }
    }

    public class SQLiteConnectionStringBuilder : SqliteConnectionStringBuilder
    {
    }

    public class SQLiteCommand : SqliteCommand
    {
    }

    public class SQLiteParameter : SqliteParameter
    {
        /// <summary>
        /// A null value is stored as NULL, as System.Data.SQLite does.
        /// </summary>
        public SQLiteParameter(string name, object value) : base(name, value ?? DBNull.Value)
        {
        }
    }

    public class SQLiteDataAdapter : System.Data.Common.DbDataAdapter
    {
        public SQLiteDataAdapter(SQLiteCommand cmd)
        {
            SelectCommand = cmd;
        }
    }
}
