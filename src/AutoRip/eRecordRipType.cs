/*
 * Kind of rip, numbered 0 to 2: manual, autorip or wished.
 */
namespace AutoRip
{
    public enum eRecordRipType
    {
        manual = 0,
        autorip = 1,
        wished = 2
    }
}
