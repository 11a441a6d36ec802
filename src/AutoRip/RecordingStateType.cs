/*
 * Three recording states numbered 0 to 2: not active, storing, recorded.
 */
namespace AutoRip
{
    public enum RecordingStateType
    {
        NOT_ACTIVE = 0,
        STORING = 1,
        RECORDED = 2
    }
}
