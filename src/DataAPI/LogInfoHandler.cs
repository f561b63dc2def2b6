/*
 * Reads and writes the log table in the SQLite database. Each static method opens its own
 * connection with the configured connection string and password, wraps the command in
 * SQLiteHelper, runs its statements and closes, so calls share no state. The write methods run
 * inside a transaction that is committed before the connection closes, while the read method uses
 * none. Rows come back as LogInfo objects, newest first by the time column.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Windows; using PhonebookServer.Database;

namespace PhonebookServer.DataAPI
{
    // Log info handing.
    public class LogInfoHandler
    {
        public static void AddLog(String action, String parameter)
        {
            using (SQLiteConnection conn = new SQLiteConnection(SQLiteConfig.CONN_STRING))
            {
                using (SQLiteCommand cmd = new SQLiteCommand())
                {
                    // The password has to be set before Open, because SQLiteManager encrypted the
                    // file with it when it was created.
                    conn.SetPassword(SQLiteConfig.DB_PWD);
                    conn.Open();

                    cmd.Connection = conn;
                    SQLiteHelper dbExecutor = new SQLiteHelper(cmd);
                    dbExecutor.BeginTransaction();

                    Dictionary<String, object> dataMap = new Dictionary<string, object>();
                    // Only action and parameter are supplied; time is filled by the column default
                    // DATETIME('NOW', 'LOCALTIME') declared in SQLiteConfig.
                    dataMap["action"] = action;
                    dataMap["parameter"] = parameter;
                    dbExecutor.Insert("log", dataMap);
                    // If Insert throws, this Commit is skipped and the exception leaves through
                    // the using blocks.
                    dbExecutor.Commit();
                    
                    conn.Close();
                }
            }
        }

        public static List<LogInfo> GetLogInfos()
        {
            // An empty table gives an empty list, never null.
            List<LogInfo> logList = new List<LogInfo>();
            using (SQLiteConnection conn = new SQLiteConnection(SQLiteConfig.CONN_STRING))
            {
                using (SQLiteCommand cmd = new SQLiteCommand())
                {
                    conn.SetPassword(SQLiteConfig.DB_PWD);
                    conn.Open();

                    cmd.Connection = conn;
                    SQLiteHelper dbExecutor = new SQLiteHelper(cmd);

                    // DATETIME('NOW', 'LOCALTIME') stores text as YYYY-MM-DD HH:MM:SS, so sorting
                    // that text descending puts the newest entries first.
                    DataTable dt = dbExecutor.Select("SELECT * FROM log order by time desc;");
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow dr in dt.Rows)
                        {
                            // Each column goes through ToString, so a NULL remark (DBNull) becomes
                            // an empty string; id must parse as an int or int.Parse throws.
                            LogInfo log = new LogInfo(int.Parse(dr["id"].ToString()), dr["action"].ToString(), dr["time"].ToString(), dr["remark"].ToString(), dr["parameter"].ToString());
                            logList.Add(log);
                        }
                    }

                    conn.Close();
                }
            }
            return logList;
        }

        public static void ModifyLog(LogInfo log)
        {
            using (SQLiteConnection conn = new SQLiteConnection(SQLiteConfig.CONN_STRING))
            {
                using (SQLiteCommand cmd = new SQLiteCommand())
                {
                    conn.SetPassword(SQLiteConfig.DB_PWD);
                    conn.Open();

                    cmd.Connection = conn;
                    SQLiteHelper dbExecutor = new SQLiteHelper(cmd);
                    dbExecutor.BeginTransaction();

                    Dictionary<String, object> dataMap = new Dictionary<string, object>();
                    // Only the remark is written, and the row is matched by Id, so the other
                    // properties of log are ignored.
                    dataMap["remark"] = log.Remark;

                    Dictionary<String, object> condMap = new Dictionary<string, object>();
                    condMap["id"] = log.Id;

                    dbExecutor.Update("log", dataMap, condMap);
                    dbExecutor.Commit();

                    conn.Close();
                }
            }
        }

        public static void DeleteLogs(List<int> ids)
        {
            using (SQLiteConnection conn = new SQLiteConnection(SQLiteConfig.CONN_STRING))
            {
                using (SQLiteCommand cmd = new SQLiteCommand())
                {
                    conn.SetPassword(SQLiteConfig.DB_PWD);
                    conn.Open();

                    cmd.Connection = conn;
                    SQLiteHelper dbExecutor = new SQLiteHelper(cmd);
                    dbExecutor.BeginTransaction();

                    // All deletes share one transaction and are committed together; an empty list
                    // commits nothing. For example, id 7 produces DELETE FROM log WHERE id='7';
                    foreach (int id in ids)
                    {
                        dbExecutor.Execute("DELETE FROM log WHERE id='" + id + "';");
                    }
                    dbExecutor.Commit();

                    conn.Close();
                }
            }
        }

        public static void DeleteAllLogs()
        {
            using (SQLiteConnection conn = new SQLiteConnection(SQLiteConfig.CONN_STRING))
            {
                using (SQLiteCommand cmd = new SQLiteCommand())
                {
                    conn.SetPassword(SQLiteConfig.DB_PWD);
                    conn.Open();

                    cmd.Connection = conn;
                    SQLiteHelper dbExecutor = new SQLiteHelper(cmd);
                    dbExecutor.BeginTransaction();
                    // Removes every row but keeps the table itself.
                    dbExecutor.Execute("DELETE FROM log;");
                    dbExecutor.Commit();

                    conn.Close();
                }
            }
        }
    }
}
