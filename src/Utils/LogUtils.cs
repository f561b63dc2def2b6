/*
 * Turns stored log records into display text in the current language. Each Action is a resource
 * key, and the record's comma-separated Parameter values fill the numbered placeholders in the
 * looked-up text.
 */
using PhonebookServer.DataAPI;
using PhonebookServer.Lang;
using System.Collections.Generic;

namespace PhonebookServer.Utils
{
    public class LogUtils
    {
        public static string Translate(string src, string[] replaces)
        {
            for (int i = 0; i < replaces.Length; i++)
            {
                // Example: "Deleted _FLAG1_ from _FLAG2_" with { "Ann", "Family" } gives "Deleted
                // Ann from Family", and placeholders beyond the supplied values stay as they are.
                src = src.Replace("_FLAG" + (i + 1) + "_", replaces[i]);
            }

            return src;
        }

        /// <summary>
        /// 解析日志列表 翻译成多国语言
        /// </summary>
        /// <param name="logList">日志列表</param>
        /// <returns>翻译后的日志列表</returns>
        public static List<LogInfo> ParseLogList(List<LogInfo> logList)
        {
            if (logList == null || logList.Count == 0) return null;

            List<LogInfo> parsedLogList = new List<LogInfo>();

            // The LogInfo objects passed in are changed in place and the same objects go into the
            // returned list. An Action with no matching resource becomes an empty string.
            foreach(LogInfo log in logList)
            {
                if (log.Parameter == null)
                {
                    log.Action = LangUtils.GetDynamicString(log.Action);
                }
                else
                {
                    string[] replaces = log.Parameter.Split(',');
                    log.Action = Translate(LangUtils.GetDynamicString(log.Action), replaces);
                }

                parsedLogList.Add(log);
            }

            return parsedLogList;
        }
    }
}
