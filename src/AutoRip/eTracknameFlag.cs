/*
 * Marks a track name as unknown (0) or known (1).
 */
namespace AutoRip
{
    public enum eTracknameFlag
    {
        TYPE_UNKNOWN = 0,
        TYPE_KNOWN = 1
    }
}
