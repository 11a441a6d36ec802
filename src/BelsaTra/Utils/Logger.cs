using System;
using log4net;
using log4net.Core;

namespace BelsaTra.Utils
{
    /// <summary>
    /// The application log. Lines are handed on to log4net; the host configures the appenders.
    /// </summary>
    public class Logger
    {
        /// <summary>
        /// Log of the radio QA traces (why a station was skipped, ...).
        /// </summary>
        public static readonly ILog qaRadioLog = LogManager.GetLogger("QA.Radio");

        private static readonly Logger instance = new Logger();

        private readonly ILog log;

        private Logger()
        {
            log = LogManager.GetLogger(typeof(Logger));
        }

        public static Logger Instance()
        {
            return instance;
        }

        public void WriteLog(LogLevels level, string message)
        {
            log.Logger.Log(typeof(Logger), ToLog4NetLevel(level), message, null);
        }

        private static Level ToLog4NetLevel(LogLevels level)
        {
            switch (level)
            {
                case LogLevels.Critical:
                    return Level.Critical;
                case LogLevels.Error:
                    return Level.Error;
                case LogLevels.WARNING:
                    return Level.Warn;
                case LogLevels.logINFO:
                    return Level.Info;
                case LogLevels.DEBUG:
                    return Level.Debug;
                default:
                    return Level.Verbose;
            }
        }
    }
}
