namespace ManagedInterfaces
{
    /// <summary>
    /// Stream types of the simple station filter (persisted as int).
    /// </summary>
    public enum eStreamFilterType
    {
        all = 0,
        mp3wma = 1,
        mp3 = 2,
        aac = 3,
        wma = 4
    }

    /// <summary>
    /// Streams of a station shown (persisted as int, sent to the view server as stream_grouping).
    /// </summary>
    public enum eMultiStreams
    {
        best_streams = 0,
        all_streams = 1
    }

    /// <summary>
    /// Quality steps of the simple station filter.
    /// </summary>
    public enum eQuality
    {
        bitrate_quality_all,
        bitrate_quality_medium,
        bitrate_quality_good,
        bitrate_quality_better,
        bitrate_quality_verygood,
        bitrate_quality_excellent
    }
}
