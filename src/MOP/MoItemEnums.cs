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
        Reviewed = 1    // 0, the default of every item, is not reviewed
    }

    public enum ItemTextColorType
    {
    }

    public enum ItemActions
    {
    }
}
