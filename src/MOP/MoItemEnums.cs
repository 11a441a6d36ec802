namespace MOP
{
    /// <summary>
    /// kind of a Music Organizer item
    /// </summary>
    public enum ItemTypes
    {
        AudioSearchResult,
        VideoSearchResult,
        AudioDownloading,
        VideoDownloading,
        VideoMusicFile,
        SourceCaptureVideo
    }

    public enum QualityTypes
    {
        Reviewed
    }

    public enum ItemTextColorType
    {
    }

    public enum ItemActions
    {
    }
}
