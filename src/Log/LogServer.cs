/*
 * Runs the background thread that empties Logger's queue. HandleLog loops while Running: it writes
 * each dequeued Log through Logger.Record, sleeps 1 ms when the queue is empty, and bumps a
 * counter on every pass. Logger.Trace calls Start after each enqueue. Start compares that counter
 * to tell whether the thread is still looping, and restarts the thread once it has made no
 * progress over more than MAX_WAIT consecutive calls.
 */
using System.Threading;

namespace PhonebookServer.Log
{
    /// <summary>
    /// Log Process Server
    /// </summary>
    public class LogServer
    {
        /// <summary>
        /// The number of consecutive no-progress Start calls that are tolerated before the thread
        /// is restarted.
        /// </summary>
        public const int MAX_WAIT = 10;

        private static LogServer _logServer;

        private LogServer()
        {
            _procThd = new Thread(HandleLog);
            this.Running = false;
        }

        public static LogServer GetInstance()
        {
            if (_logServer == null)
                _logServer = new LogServer();

            return _logServer;
        }

        /// <summary>
        /// Returns null until GetInstance has been called at least once; this property never
        /// creates the instance.
        /// </summary>
        public static LogServer Instance
        {
            get
            {
                return _logServer;
            }
        }

        public bool Running
        {
            get;
            private set;
        }

        int _gCount = 0;

        int _gWaitCount = 0;

        Thread _procThd = null;


        public void Start()
        {
            if (Running)
            {
                // Liveness check: if _gCount changed during a 1 ms sleep, the worker is looping,
                // so the wait count resets and Start returns.
                int preCount = _gCount;
                Thread.Sleep(1);
                if (_gCount != preCount)
                {
                    _gWaitCount = 0;
                    return;
                }

                // Example: with MAX_WAIT at 10, the eleventh consecutive Start that sees no
                // progress falls through and restarts the thread.
                _gWaitCount++;
                if (_gWaitCount <= MAX_WAIT)
                    return;

                this.Running = false;
                _gWaitCount = 0;
            }

            try
            {
                //start thread
                Stop();
                this.Running = true;
                if(_procThd==null)
                    _procThd = new Thread(HandleLog);

                if (_procThd.ThreadState == ThreadState.Unstarted||_procThd.ThreadState == ThreadState.Stopped)
                    _procThd.Start();
            }
            catch { }
        }

        public void Stop()
        {
            this.Running = false;
            try
            {
                if (_procThd != null)
                {
                    _procThd.DisableComObjectEagerCleanup();
                    _procThd.Abort();
                }
            }
            catch { }
            finally
            {
                _procThd = null;
            }
        }

        private void HandleLog()
        {
            while (this.Running)
            {
                // The counter wraps back to 1 after 10000. Start only checks whether it changed,
                // never its size.
                _gCount++;
                if (_gCount > 10000)
                    _gCount = 1;
                Log log = Logger.DeQueue();
                if (log == null)
                {
                    Thread.Sleep(1);
                    continue;
                }

                // Passing false means a failed write is dropped, not queued again.
                Logger.Record(log, false);
            }
        }
    }
}
