namespace BelsaTra.Utils
{
    /// <summary>
    /// Severity of a log line. The code grew up with several spellings for each
    /// severity; all spellings of one severity share one value.
    /// </summary>
    public enum LogLevels
    {
        // method-entry and counter traces
        VERBOSE = 0,
        TRACE = VERBOSE,
        ALL_LOG = VERBOSE,

        // internals
        DEBUG = 1,
        debug = DEBUG,
        DEBUG_1 = DEBUG,
        DEBUG_LOG = DEBUG,
        cLogDebug = DEBUG,
        lvDEBUGVIP = DEBUG,

        // state reports
        logINFO = 2,
        info = logINFO,
        LOG_LEVEL_INFO = logINFO,
        LogLevelInfo = logINFO,
        AND_LOG = logINFO,

        // odd states
        WARNING = 3,
        WARN = WARNING,
        logWARNING = WARNING,

        // failures and caught exceptions
        Error = 4,
        ERROR = Error,
        error = Error,
        ERROR_LOG = Error,
        LOG_ERROR = Error,
        LOG_LEVEL_ERROR = Error,
        logERROR = Error,
        logERR = Error,
        cLogError = Error,
        LogLevelExceptions = Error,

        // lines that must always show
        Critical = 5
    }
}
