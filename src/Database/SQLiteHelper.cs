/*
 * Wraps one SQLiteCommand that every method reuses, so each call replaces its text and parameters
 * and only one call can run at a time. Insert and Update build their SQL from dictionary keys and
 * pass each value through AddParameter, which names parameters @v0, @v1 and so on in the order
 * they are added. Execute binds them, runs the statement and clears them. BeginTransaction and
 * Commit are plain statements on the same connection, so the statements between them share one
 * transaction. CreateTable turns an SQLiteTable's columns and foreign keys into a single CREATE
 * TABLE IF NOT EXISTS.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Text;

namespace PhonebookServer.Database
{
    /// <summary>
    /// Runs statements on the connection of the command it is given. Insert and Update pass the
    /// values as parameters.
    /// </summary>
    public class SQLiteHelper
    {
        /// <summary>
        /// Shared by every call; its connection decides which database the statements run on.
        /// </summary>
        private SQLiteCommand cmd;

        public SQLiteHelper(SQLiteCommand command)
        {
            this.cmd = command;
        }

        public void BeginTransaction()
        {
            Execute("BEGIN TRANSACTION;");
        }

        public void Commit()
        {
            Execute("COMMIT;");
        }

        public void Insert(String tableName, Dictionary<String, object> dic)
        {
            List<String> columns = new List<String>();
            List<String> names = new List<String>();
            List<SQLiteParameter> parameters = new List<SQLiteParameter>();
            // Column names and parameter names are built in the same loop, so the nth column lines
            // up with the nth value; {Name: "A", Ring: 1} gives (`Name`, `Ring`) VALUES (@v0,
            // @v1).
            foreach (KeyValuePair<String, object> kv in dic)
            {
                columns.Add("`" + kv.Key + "`");
                names.Add(AddParameter(parameters, kv.Value));
            }
            Execute(String.Format("INSERT INTO `{0}` ({1}) VALUES ({2});", tableName, String.Join(", ", columns), String.Join(", ", names)), parameters);
        }

        /// <summary>
        /// Sets the columns of dicData on the rows whose columns all equal those of dicCond.
        /// </summary>
        public void Update(String tableName, Dictionary<String, object> dicData, Dictionary<String, object> dicCond)
        {
            // One list serves both clauses, so the WHERE parameters keep counting after the SET
            // ones: dicData {Name} and dicCond {Id} give SET `Name` = @v0 WHERE `Id` = @v1.
            List<SQLiteParameter> parameters = new List<SQLiteParameter>();
            String set = String.Join(", ", Assignments(dicData, parameters));
            String where = String.Join(" AND ", Assignments(dicCond, parameters));
            Execute(String.Format("UPDATE `{0}` SET {1} WHERE {2};", tableName, set, where), parameters);
        }

        /// <summary>
        /// Used by Update for both SET and WHERE; the caller joins the pieces with a comma or with
        /// AND.
        /// </summary>
        private static List<String> Assignments(Dictionary<String, object> dic, List<SQLiteParameter> parameters)
        {
            List<String> assignments = new List<String>();
            foreach (KeyValuePair<String, object> kv in dic)
                assignments.Add("`" + kv.Key + "` = " + AddParameter(parameters, kv.Value));
            return assignments;
        }

        /// <summary>
        /// Adds the value as the next numbered parameter and returns that parameter's name.
        /// </summary>
        private static String AddParameter(List<SQLiteParameter> parameters, object value)
        {
            // Numbering by the list's current count keeps each name unique within one statement.
            String name = "@v" + parameters.Count;
            parameters.Add(new SQLiteParameter(name, value));
            return name;
        }

        public void Execute(String sql)
        {
            Execute(sql, new List<SQLiteParameter>());
        }

        private void Execute(String sql, List<SQLiteParameter> parameters)
        {
            cmd.CommandText = sql;
            // Cleared before binding so parameters from an earlier statement on the shared command
            // don't carry over, and cleared again after running so the next statement starts
            // empty.
            cmd.Parameters.Clear();
            foreach (SQLiteParameter parameter in parameters)
                cmd.Parameters.Add(parameter);
            cmd.ExecuteNonQuery();
            cmd.Parameters.Clear();
        }

        public DataTable Select(String sql)
        {
            cmd.CommandText = sql;
            // Select runs its SQL with no parameters, so any left on the shared command are
            // removed first.
            cmd.Parameters.Clear();
            DataTable dt = new DataTable();
            SQLiteDataAdapter da = new SQLiteDataAdapter(cmd);
            // Fill reads every row of the result into the new DataTable; an empty result gives a
            // table with no rows.
            da.Fill(dt);
            return dt;
        }

        /// <summary>
        /// Writes each column as name, type (the ColType name in capitals), PRIMARY KEY
        /// [AUTOINCREMENT], NOT NULL, UNIQUE and DEFAULT as its flags say, then a FOREIGN KEY
        /// clause for each entry of table.ForeignKey.
        /// </summary>
        public void CreateTable(SQLiteTable table)
        {
            List<String> definitions = new List<String>();
            foreach (SQLiteColumn col in table.Columns)
            {
                StringBuilder sb = new StringBuilder();
                // The enum name becomes the SQL type, so ColType.Integer is written as INTEGER.
                sb.Append("`" + col.ColumnName + "` " + col.ColDataType.ToString().ToUpper());
                if (col.PrimaryKey)
                {
                    sb.Append(" PRIMARY KEY");
                    if (col.AutoIncrement)
                        sb.Append(" AUTOINCREMENT");
                }
                if (col.NotNull)
                    sb.Append(" NOT NULL");
                if (col.Unique)
                    sb.Append(" UNIQUE");
                if (!String.IsNullOrEmpty(col.DefaultValue))
                    sb.Append(" DEFAULT " + col.DefaultValue);
                definitions.Add(sb.ToString());
            }
            // ForeignKey maps a local column to pairs of referenced table and column; each pair
            // becomes its own clause, placed after all the column definitions because SQLite puts
            // table constraints after the columns.
            foreach (KeyValuePair<String, Dictionary<String, String>> fk in table.ForeignKey)
            {
                foreach (KeyValuePair<String, String> target in fk.Value)
                {
                    definitions.Add(String.Format("FOREIGN KEY (`{0}`) REFERENCES `{1}` (`{2}`)", fk.Key, target.Key, target.Value));
                }
            }
            // IF NOT EXISTS makes a second call for an existing table do nothing instead of
            // failing.
            Execute(String.Format("CREATE TABLE IF NOT EXISTS `{0}` ({1});", table.TableName, String.Join(", ", definitions)));
        }
    }
}
