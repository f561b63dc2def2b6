/*
 * Holds the central settings for the SQLite database: its password, file location and connection
 * string, plus its version, creation time and initialised flag, which are kept in the application
 * config through ConfigUtil. The config-backed properties read the config again on every access
 * instead of caching it. The class also describes the directory, contacts and log tables as
 * SQLiteTable schemas and collects them in TBLS for SQLiteManager to create.
 */
using PhonebookServer.Utils;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace PhonebookServer.Database
{
    class SQLiteConfig
    {
        /// <summary>
        /// Used both to encrypt the file when it is created and to open every later connection.
        /// </summary>
        public static String DB_PWD
        {
            get { return "DB_PASSWORD_PLACEHOLDER"; }
        }

        public static String DB_NAME
        {
            get { return ConfigUtil.GetAppConfig("DB_NAME"); }
        }

        public static float DB_VER
        {
            // float.Parse throws if the stored value is not a number; the setter stores
            // float.ToString, and both use the current culture, so the value round-trips within
            // one culture.
            get { return float.Parse(ConfigUtil.GetAppConfig("DB_VER")); }
            set { ConfigUtil.SetAppConfig("DB_VER", value.ToString()); }
        }

        public static String CREATE_TIME
        {
            get { return ConfigUtil.GetAppConfig("CREATE_TIME"); }
            set { ConfigUtil.SetAppConfig("CREATE_TIME", value); }
        }

        public static string GetAppPath()
        {
            string strPath = Process.GetCurrentProcess().MainModule.FileName;
            string strBasePath = Path.GetDirectoryName(strPath);
            return strBasePath;
        }

        public static String DB_FILE
        {
            get
            {
                // The parts are joined without a separator, so DB_PATH must begin and end with
                // one; for example, base C:\app, DB_PATH \db\ and DB_NAME pb.db give
                // C:\app\db\pb.db.
                return GetAppPath() + ConfigUtil.GetAppConfig("DB_PATH") + DB_NAME;
            }
        }

        public static Boolean DB_INITED
        {
            // Any value other than exactly false counts as initialised, including a differently
            // cased False.
            get { return ConfigUtil.GetAppConfig("DB_INITED") != "false"; }
            set { ConfigUtil.SetAppConfig("DB_INITED", value ? "true" : "false"); }
        }

        public static String CONN_STRING
        {
            get { return String.Format("data source={0}", DB_FILE); }
        }

        /// <summary>
        /// Same format as CONN_STRING, but for any file path.
        /// </summary>
        public static String GenerateConnString(String dbFile)
        {
            return String.Format("data source={0}", dbFile);
        }

        /// <summary>
        /// Each schema getter builds a new SQLiteTable on every access.
        /// </summary>
        private static SQLiteTable TBL_DIRECTORY
        {
            get
            {
                SQLiteTable t = new SQLiteTable("directory");
                t.Columns.Add(new SQLiteColumn("id", true));
                t.Columns.Add(new SQLiteColumn("pid", ColType.Integer));
                t.Columns.Add(new SQLiteColumn("title", ColType.Text));
                t.Columns.Add(new SQLiteColumn("prompt", ColType.Text, false, false, true, false));
                // The default stores the local time at insert, using SQLite's DATETIME('NOW',
                // 'LOCALTIME').
                t.Columns.Add(new SQLiteColumn("create_time", ColType.DateTime, false, false, false, false, "(DATETIME('NOW', 'LOCALTIME'))"));
                return t;
            }
        }

        private static SQLiteTable TBL_CONTACTS
        {
            get
            {
                SQLiteTable t = new SQLiteTable("contacts");
                t.Columns.Add(new SQLiteColumn("id", true));
                t.Columns.Add(new SQLiteColumn("did", ColType.Integer, false, false, true));
                t.Columns.Add(new SQLiteColumn("name", ColType.Text, false, false, true));
                t.Columns.Add(new SQLiteColumn("telephone", ColType.Text, false, false, true));
                t.Columns.Add(new SQLiteColumn("mobile", ColType.Text));
                t.Columns.Add(new SQLiteColumn("other", ColType.Text));
                t.Columns.Add(new SQLiteColumn("ring", ColType.Integer, false, false, true));
                t.Columns.Add(new SQLiteColumn("grp", ColType.Text));
                t.Columns.Add(new SQLiteColumn("create_time", ColType.DateTime, false, false, false, false, "(DATETIME('NOW', 'LOCALTIME'))"));
                // Links contacts.did to directory.id; the inner dictionary maps the referenced
                // table name to its column.
                t.SetForeignKey("did", new Dictionary<string, string> { { "directory", "id" } });
                return t;
            }
        }

        private static SQLiteTable TBL_LOG
        {
            get
            {
                SQLiteTable t = new SQLiteTable("log");
                t.Columns.Add(new SQLiteColumn("id", true));
                t.Columns.Add(new SQLiteColumn("action", ColType.Text));
                t.Columns.Add(new SQLiteColumn("remark", ColType.Text));
                t.Columns.Add(new SQLiteColumn("parameter", ColType.Text));
                t.Columns.Add(new SQLiteColumn("time", ColType.DateTime, false, false, false, false, "(DATETIME('NOW', 'LOCALTIME'))"));
                return t;
            }
        }

        /// <summary>
        /// The array order is creation order, so directory exists before contacts, which references
        /// it. As a static field initialiser, it runs the getters once, when the class is first
        /// used.
        /// </summary>
        public static SQLiteTable[] TBLS = { TBL_DIRECTORY, TBL_CONTACTS, TBL_LOG };
    }
}
