namespace AutoRip
{
    /// <summary>
    /// A station row as the ripper sees it (implemented by RTListServerItem).
    /// </summary>
    public interface IRTListServerItem
    {
        int StreamId { get; }
        int Id { get; }
        int CutInfo { get; }
        eStreamType StreamType { get; }
        int getBitrateKbps();

        bool IsDownloading { get; set; }
        bool IsListening { get; set; }
        bool IsActive { get; }
        bool IsContinous { get; set; }
        bool IsWishHunting { get; set; }
        bool IsRecordingTimer { get; set; }
        bool IsFavorite { get; }
    }
}
