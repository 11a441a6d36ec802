/*
 * Lifecycle states of a recording-timer job, numbered zero to five.
 */
namespace IxroVex.AutoRipContext
{
    public enum eRecordingTimerStatus
    {
        scheduled = 0,
        starting = 1,
        running = 2,
        stopping = 3,
        stopped = 4,
        failed = 5
    }
}
