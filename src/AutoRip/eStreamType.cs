namespace AutoRip
{
    /// <summary>
    /// Stream type of a station. The numbers are wire values (view server Station.StreamType,
    /// synced favourites); the aliases in each group name the same type.
    /// </summary>
    public enum eStreamType
    {
        ICY_MP3 = 1,
        ICY_AAC = 2,

        ASF_WMA = 3,
        wma = 3,
        stWMA = 3,

        MANUAL_HTTP_MP3 = 4,

        MANUAL_HTTP_WMA = 5,
        wmastandalone = 5,
        stWMAPRO = 5,

        hls = 6,
        mpegDash = 7
    }
}
