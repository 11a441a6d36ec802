namespace IxroVex.AutoRipContext
{
    // stored as int through IAutoRipConfig.getSortType/setSortType
    public enum eStationsSortType
    {
        Ranking = 0,
        Alphabet = 1,
        CutQuality = 2,
        Bitrate = 3,
        None = 4
    }
}
