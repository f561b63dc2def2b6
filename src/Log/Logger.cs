using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Collections;

namespace PhonebookServer.Log
{
    /// <summary>
    /// Writes log lines to one file per day and owner under the application folder. Normal lines
    /// pass through a queue that the LogServer thread drains.
    /// </summary>
    class Logger
    {
        /// <summary>
        /// Root Directory.
        /// </summary>
        public static string RootDir
        {
            get {
                return AppDomain.CurrentDomain.BaseDirectory;
            }
        }

        public static string GetCurrentDate()
        {
            string daytxt = DateTime.Now.ToShortDateString();
            // The date format depends on the current culture; removing "/" turns, say, 3/5/2024
            // into 352024. Cultures that use other separators keep them in the file name.
            daytxt = daytxt.Replace("/", "");

            return daytxt;
        }

        private static Queue<Log> _logQueue = new Queue<Log>();

        /// <summary>
        /// Reads Count without the lock, so the value is only approximate while other threads
        /// enqueue.
        /// </summary>
        public static int CountPending()
        {
            return _logQueue.Count;
        }

        /// <summary>
        /// Trace log
        /// </summary>
        /// <param name="owner">Owner(page or module name)</param>
        /// <param name="message">Log Content</param>
        /// <param name="logType">Log Type</param>
        public static void Trace(string owner, string message, LogType logType)
        {
            Trace(owner,message,logType,false);
        }


        /// <summary>
        /// Trace log
        /// </summary>
        /// <param name="owner">Owner(page or module name)</param>
        /// <param name="message">Log Content</param>
        /// <param name="logType">Log Type</param>
        /// <param name="metaModel">Meta Model,True:that system metadata changes occurred; False: that information the normal content </param>
        public static void Trace(string owner, string message, LogType logType, bool metaModel = false)
        {
            Log log = new Log();
            log.Owner = owner;
            log.Type = logType;
            log.Content = message;
            // metaModel writes at once on the caller's thread. Otherwise the line is queued and
            // the worker is nudged.
            if (metaModel)
                Record(log, metaModel);
            else
            {
                lock (_logQueue)
                {
                    _logQueue.Enqueue(log);
                }
                LogServer.GetInstance().Start();
            }
        }

        /// <summary>
        /// Write log to file
        /// </summary>
        /// <param name="file">File Path</param>
        /// <param name="content">Log Content</param>
        /// <returns>True - Succeeded, False - Failed</returns>
        public static bool WriteFile(string file, string content)
        {
            bool isSucceed = true;
            FileStream fs = null;
            StreamWriter writer = null;

            // A failure on either path gives false, and what was opened is closed below.
            if (File.Exists(file))
            {
                try
                {
                    fs = new FileStream(file, FileMode.Append);
                    writer = new StreamWriter(fs);
                    writer.WriteLine(content);
                }
                catch
                {
                    isSucceed = false;
                }
            }
            else
            {
                try
                {
                    fs = new FileStream(file, FileMode.Create);
                    writer = new StreamWriter(fs);
                    writer.WriteLine(content);
                    writer.Flush();
                }
                catch
                {
                    isSucceed = false;
                }
            }

            if (writer != null)
                writer.Close();

            if (fs != null)
                fs.Close();

            return isSucceed;
        }

        /// <summary>
        /// Record log to file
        /// </summary>
        /// <param name="log">Log Entity</param>
        /// <param name="metaModel">Meta Model,True:that system metadata changes occurred; False: that information the normal content </param>
        public static void Record(Log log,bool metaModel)
        {
            string filename = Logger.RootDir + "/" + Logger.GetCurrentDate() + "-" + log.Owner + ".txt";
            string message = "[" + DateTime.Now.ToString() + "]" + "[" + log.Type.ToString() + "]" + log.Content;
            bool ret = WriteFile(filename, message);
            // A failed immediate (metaModel) write is queued once and retried by the LogServer
            // thread; a failed queued write is dropped.
            if (!ret && metaModel)
                Trace(log.Owner,log.Content, log.Type, false);
        }

        /// <summary>
        /// Get Queue LOG.
        /// </summary>
        /// <returns></returns>
        public static Log DeQueue()
        {
            // The count is checked without the lock only to return quickly; Dequeue is still
            // guarded in case another reader emptied the queue.
            if(_logQueue.Count==0)
                return null;

            lock (_logQueue)
            {
                try
                {
                    return _logQueue.Dequeue();
                }
                catch { }

                return null;
            }
        }
    }

    public class Log
    {
        public string Owner { get; set; }

        public string Content { get; set; }

        public LogType Type { get; set; }

        public DateTime CreateTime { get; set; }

        public Log()
        {
            CreateTime = DateTime.Now;
        }
    }
}
