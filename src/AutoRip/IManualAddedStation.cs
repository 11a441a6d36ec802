namespace AutoRip
{
    /// <summary>
    /// A station the user added by hand in the host's dialog.
    /// </summary>
    public interface IManualAddedStation
    {
        string MirrorUrl { get; }
        int StationId { get; set; }
        int StreamId { get; set; }
        string Name { get; }

        // kbit/s
        int Bitrate { get; }
        string CountryCode { get; }
        eStreamType StreamType { get; }
    }
}
