/*
 * Describes a table in memory: its name, its columns, and foreign keys keyed by a local column,
 * each mapping a referenced table to its column.
 */
using System;
using System.Collections.Generic;

namespace PhonebookServer.Database
{
    public class SQLiteTable
    {
        public String TableName = "";
        public SQLiteColumnList Columns = new SQLiteColumnList();
        public Dictionary<String, Dictionary<String, String>> ForeignKey
            = new Dictionary<String, Dictionary<String, String>>();

        public SQLiteTable(String name)
        {
            this.TableName = name;
        }

        public void SetForeignKey(String colCond, Dictionary<String, String> keyTbl)
        {
            ForeignKey.Add(colCond, keyTbl);
        }
    }
}
