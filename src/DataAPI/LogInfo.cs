/*
 * Holds one row of the log table as plain properties; the handler's read query fills it with the
 * integer id and every other column converted to text.
 */
using PhonebookServer.Database;
using System;
using System.Data.SQLite;
using System.Windows;

namespace PhonebookServer.DataAPI
{
    public class LogInfo
    {
        public int Id { get; set; }
        public String Action { get; set; }
        /// <summary>
        /// Text as read back from the table's time column, not a parsed DateTime.
        /// </summary>
        public String CreateTime { get; set; }
        public String Remark { get; set; }
        public String Parameter { get; set; }

        public LogInfo(int id, String action, String dateTime, String remark, String parameter)
        {
            this.Id = id;
            this.Action = action;
            this.CreateTime = dateTime;
            this.Remark = remark;
            this.Parameter = parameter;
        }
    }
}
