namespace AutoRip
{
    /// <summary>
    /// A social-radio track the host downloads.
    /// </summary>
    public interface ISocialRadioTrack
    {
        string Name { get; }
        string ArtistTitle { get; }
        int Id { get; }
        long DownloadedSize { get; }
        long TotalSize { get; }
    }
}
