/*
 * Holds a table column's name, SQL type and constraint flags in public fields. Both short
 * constructors chain into the full one, which sets every field, and SQLiteColumnList is a plain
 * list of such columns.
 */
using System;
using System.Collections.Generic;

namespace PhonebookServer.Database
{
    /// <summary>
    /// In-memory description of a column, from which SQLiteHelper.CreateTable writes its definition.
    /// </summary>
    public class SQLiteColumn
    {
        public String ColumnName = "";
        public ColType ColDataType = ColType.Text;
        public bool PrimaryKey = false;
        /// <summary>
        /// Only written when PrimaryKey is also set, since CreateTable checks it inside the
        /// primary-key branch.
        /// </summary>
        public bool AutoIncrement = false;
        public bool NotNull = false;
        public bool Unique = false;
        /// <summary>
        /// Written after DEFAULT as it stands, so a text default needs its own quotes, such as
        /// "'none'"; a null or empty value writes no DEFAULT clause.
        /// </summary>
        public String DefaultValue = "";

        /// <summary>
        /// An integer primary key; with autoIncrement it counts itself up.
        /// </summary>
        public SQLiteColumn(String colName, bool autoIncrement)
            : this(colName, ColType.Integer, true, autoIncrement, false)
        {
        }

        /// <summary>
        /// A plain column: not a key, not auto-incremented, nullable, and, through the optional
        /// parameters, not unique and with no default.
        /// </summary>
        public SQLiteColumn(String colName, ColType colDataType)
            : this(colName, colDataType, false, false, false)
        {
        }

        public SQLiteColumn(String colName, ColType colDataType, bool primaryKey, bool autoIncrement, bool notNull, bool unique = false, String defaultValue = "")
        {
            this.ColumnName = colName;
            this.ColDataType = colDataType;
            this.PrimaryKey = primaryKey;
            this.AutoIncrement = autoIncrement;
            this.NotNull = notNull;
            this.Unique = unique;
            this.DefaultValue = defaultValue;
        }
    }

    public class SQLiteColumnList : List<SQLiteColumn>
    {
    }
}
