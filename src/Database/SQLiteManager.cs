/*
 * Sets up the database on first run. OnCreate opens the configured file, encrypts it with the
 * configured password, records the version and creation time in the config, builds every table in
 * SQLiteConfig.TBLS, and marks the database initialised only after that.
 */
using System.Data.SQLite;

namespace PhonebookServer.Database
{
    class SQLiteManager
    {
        private const float DB_VER = 2.0f;

        public float GetDbVersion()
        {
            return DB_VER;
        }

        public void OnCreate()
        {
            using (SQLiteConnection dbConn = new SQLiteConnection())
            {
                SQLiteConnectionStringBuilder sqlCsb = new SQLiteConnectionStringBuilder();
                sqlCsb.DataSource = SQLiteConfig.DB_FILE;
                dbConn.ConnectionString = sqlCsb.ToString();
                dbConn.Open();

                // Set password
                dbConn.ChangePassword(SQLiteConfig.DB_PWD);
                sqlCsb.Clear();

                dbConn.Close();
            }

            // Set DB_VER
            SQLiteConfig.DB_VER = this.GetDbVersion();
            // The initialised flag is written last, after the tables are created, so an exception
            // before then leaves it unchanged.
            SQLiteConfig.CREATE_TIME = System.DateTime.Now.ToString();

            // Create tables
            this.CreateTables();

            // Set initializing flag
            SQLiteConfig.DB_INITED = true;
        }

        private void CreateTables()
        {
            using (SQLiteConnection conn = new SQLiteConnection(SQLiteConfig.CONN_STRING))
            {
                using (SQLiteCommand cmd = new SQLiteCommand())
                {
                    conn.SetPassword(SQLiteConfig.DB_PWD);
                    conn.Open();

                    cmd.Connection = conn;
                    SQLiteHelper dbExecutor = new SQLiteHelper(cmd);
                    // Tables are created in TBLS order, so directory exists before contacts
                    // references it.
                    foreach (SQLiteTable table in SQLiteConfig.TBLS)
                    {
                        dbExecutor.CreateTable(table);
                    }

                    conn.Close();
                }
            }
        }

        public void OnUpgrade()
        {
        }
    }
}
