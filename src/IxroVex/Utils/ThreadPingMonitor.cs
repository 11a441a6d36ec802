using System;
using log4net;
using System.Threading;

namespace IxroVex.Utils
{
    /// <summary>
    /// Pings monitor
    /// </summary>
    class ThreadPingMonitorException : System.Exception
    {
        public ThreadPingMonitorException(string msg) : base(msg)
        {
        }
    }

    /// <summary>
    /// Thread ping monitoring
    ///
    /// Use-case client:
    /// 1) Create an instance and start the monitor
    /// 2) Keep a reference to the object and send it to the thread that you want to monitor
    ///
    /// Use-case monitored thread:
    /// 3) Call Ping() in its event loop - this will signal/reset the ping event
    ///
    /// Notes:
    /// - this is a .NET port of the 'WS' PING monitoring
    /// </summary>
    public class ThreadPingMonitor
    {
        /// <summary>
        /// Identifier for logging
        /// </summary>
        private readonly string id;


        /// <summary>
        /// Logger
        /// </summary>
        private ILog logger;

        /// <summary>
        /// Ping event. Reset event
        /// </summary>
        private AutoResetEvent pingEvent;

        /// <summary>
        /// Stop event
        /// </summary>
        private AutoResetEvent stopEvent;

        /// <summary>
        /// Monitor thread
        /// </summary>
        private Thread thread;

        /// <summary>
        /// Interval between ping requests
        /// </summary>
        readonly int RequestIntervalMillis;

        /// <summary>
        /// Amount of time after which a warning is triggered
        /// </summary>
        readonly int ResponseWarningMillis;

        /// <summary>
        /// Amount of time after which a timeout is triggered
        /// </summary>
        readonly int ResponseTimeoutMillis;

        readonly int ReportStatsIntervalMillis;

        readonly bool ForceCrashOnTimeout;

        int PingWarnings;

        int PingTimeouts;

        long TotalMillisNotResponsive;

        DateTime StartTime;

        DateTime TimeOfLastReport;

        /// <summary>
        /// For calculation
        /// </summary>
        long PreviousTotalMillisNotResponsive;

        public event Action OnPingRequested;
        public event Action OnPingWarning;
        public event Action OnPingError;

        /// <param name="id">Id of monitored thread</param>
        public ThreadPingMonitor(string id)
        {
            this.id = id;

            logger = LogManager.GetLogger("ThreadPingMonitor");

            pingEvent = new AutoResetEvent(false);
            stopEvent = new AutoResetEvent(false);

            // read parameters
            RequestIntervalMillis = DebugSettings.GetInt("ThreadPingMonitor.RequestIntervalMillis", 10);
            ResponseWarningMillis = DebugSettings.GetInt("ThreadPingMonitor.ResponseWarningMillis", 500);
            ResponseTimeoutMillis = DebugSettings.GetInt("ThreadPingMonitor.ResponseTimeoutMillis", 5000);
            ReportStatsIntervalMillis = DebugSettings.GetInt("ThreadPingMonitor.ReportStatsIntervalMillis", 10000);
            // Only the value 1 turns on the crash; any other value leaves it off.
            ForceCrashOnTimeout = DebugSettings.GetInt("ThreadPingMonitor.ForceCrashOnTimeout", 0) == 1;
        }

        /// <summary>
        /// The monitored thread sets the ping event
        /// </summary>
        public void Ping()
        {
            pingEvent.Set();
        }

        /// <summary>
        /// Start the monitor thread
        /// </summary>
        public void Start()
        {
            // validate params
            if (RequestIntervalMillis <= 0 ||
                ResponseWarningMillis <= 0 ||
                ResponseTimeoutMillis < 500 ||
                ReportStatsIntervalMillis < 5000
                )
            {
                // The monitor does not start unless both intervals are positive, the timeout is at
                // least 500 ms and the report interval is at least 5000 ms.
                logger.WarnFormat("Ignoring start request (invalid values for {0})", this);
                return;
            }

            logger.InfoFormat("Starting ({0})", this);

            // The lock stops concurrent Start and Stop calls from creating a second thread or
            // clearing one that is still running.
            lock (this)
            {
                if (thread == null)
                {
                    thread = new Thread(Run);
                    thread.Start();

                    StartTime = DateTime.Now;
                }
                else
                {
                    logger.Error("invalid call to Start()");
                }
            }
        }

        /// <summary>
        /// Stop the monitor thread
        /// </summary>
        public void Stop()
        {
            logger.Info("Stopping");

            lock (this)
            {
                // The stop event is set before joining so the loop can see it. Both waits in the
                // loop include this event.
                stopEvent.Set();

                if (thread != null)
                {
                    // Run does not take this lock, so joining while holding it cannot block the
                    // monitor thread.
                    thread.Join();
                    thread = null;
                }
            }
        }

        /// <summary>
        /// Thread body
        /// </summary>
        void Run()
        {
            Thread.CurrentThread.Name = "ThreadPingMonitor";
            DoRun();

            logger.Info("Monitor thread finished");
        }

        /// <summary>
        /// The monitor event loop
        /// - Request ping
        /// - Wait for ping answer
        ///      - if latency > warning: warning
        ///      - if failure: error
        /// </summary>
        void DoRun()
        {
            // The switch below relies on this order: 0 is ping and 1 is stop. If both are
            // signalled, WaitAny returns the lower index, so a pending ping is processed first.
            var waitHandles = new WaitHandle[] {pingEvent, stopEvent};
            do
            {
                // request ping
                if (OnPingRequested != null) OnPingRequested();
                // Handlers of OnPingRequested run on the monitor thread. Latency is measured after
                // they return.
                var timeBeforeWait = DateTime.Now;

                // wait for either ping event, stop event or timeout
                // returns the index of the signalled OR it's just the timeout...
                int result = WaitHandle.WaitAny(waitHandles, ResponseTimeoutMillis);

                switch (result)
                {
                    case 0: // ping event
                        ProcessPing(timeBeforeWait);
                        break;

                    case 1: // stop event
                        return;

                    case WaitHandle.WaitTimeout:
                        ProcessFailure();
                        break;
                }

                ReportStats(false);

                // will be woken up by ping() or stop()
            } while (!stopEvent.WaitOne(RequestIntervalMillis));
        }

        void ProcessPing(DateTime timeBeforeWait)
        {
            // With the default warning of 500 ms, a 700 ms answer counts one warning and adds 700
            // to TotalMillisNotResponsive.
            var latency = DateTime.Now - timeBeforeWait;

            // create message in any case in case somebody decides to
            // switch to debug at run-time.
            var msg = string.Format("Receiving ping from {0} took {1} milliseconds", id,
                                    (int) latency.TotalMilliseconds);

            // check whether warning needed
            if (latency.CompareTo(TimeSpan.FromMilliseconds(ResponseWarningMillis)) > 0)
            {
                PingWarnings++;
                TotalMillisNotResponsive += (int) latency.TotalMilliseconds;

                logger.Warn(msg);

                if (OnPingWarning != null) OnPingWarning();

            }
        }

        void ProcessFailure()
        {
            PingTimeouts++;
            // A timeout counts the full timeout as unresponsive time, which is 5000 ms with the
            // defaults.
            TotalMillisNotResponsive += ResponseTimeoutMillis;

            string msg = string.Format("Did not receive ping from {0} for {1} ms", id, ResponseTimeoutMillis);
            logger.Error(msg);

            // Stats are reported before the error handlers run and before any forced crash. This
            // report still obeys the report interval.
            ReportStats(false);
            if (OnPingError != null) OnPingError();

            if (ForceCrashOnTimeout)
            {
                logger.Fatal("Forcing crash due to ping timeout");
                // Nothing in Run catches this. An unhandled exception on a thread ends the .NET
                // process.
                throw new Exception(string.Format("PING timeout of {0} ({1})", id, this));
            }
        }

        /// <summary>
        /// Reports whatever happened since the last time we reported
        /// </summary>
        /// <param name="force">If true, forces the report</param>
        void ReportStats(bool force)
        {
            DateTime now = DateTime.Now;
            // TimeOfLastReport starts at DateTime.MinValue, so the first call always reports.
            var howLong = now - TimeOfLastReport;

            if (force ||
                howLong.TotalMilliseconds >= ReportStatsIntervalMillis)
            {
                var timeRunning = now - StartTime;

                long totalMillis = (int) timeRunning.TotalMilliseconds;


                logger.DebugFormat("{0} PingWarnings={1} PingTimeouts={2} TotalMillisNotResponsive={3} TotalMillis={4}",
                                   this, PingWarnings, PingTimeouts, TotalMillisNotResponsive, totalMillis);


                // only send in the case something happened with the thread
                if (PreviousTotalMillisNotResponsive != TotalMillisNotResponsive)
                {
                    // Stats are sent only when unresponsive time grew since the last send. Quiet
                    // periods produce only the debug log line.
                    UserDataEvents.PingThreadMonitorStats(PingWarnings, 
                                                          PingTimeouts, 
                                                          TotalMillisNotResponsive, 
                                                          totalMillis, 
                                                          RequestIntervalMillis, 
                                                          ResponseWarningMillis, 
                                                          ResponseTimeoutMillis);
                    PreviousTotalMillisNotResponsive = TotalMillisNotResponsive;
                }

                TimeOfLastReport = now;
            }
        }

        public override string ToString()
        {
            // The crash flag comes before the report interval. With the defaults, the output looks
            // like "Id=x params=10/500/5000/False/10000".
            return string.Format("Id={0} params={1}/{2}/{3}/{4}/{5}", id,
                                 RequestIntervalMillis, ResponseWarningMillis, ResponseTimeoutMillis,
                                 ForceCrashOnTimeout,
                                 ReportStatsIntervalMillis
                );
        }
    }
}
