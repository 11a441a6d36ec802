namespace IxroVex.AutoRipContext
{
    /// <summary>
    /// Why a recording-timer job ended. job_priority is also sent to the ripper as a stop code,
    /// so the numbers stay apart from AutoRip.eRecorderStopCodes.
    /// </summary>
    public enum eRecordingTimerStopCode
    {
        none = 0,
        unknown = 101,
        finished = 102,
        cancelled = 103,
        connect_error = 104,
        critical_op = 105,
        time_expired = 106,
        job_priority = 107,
        server_running = 108,
        bandwidth_limit = 109
    }
}
