namespace SearchMusic
{
    /// <summary>
    /// A result of the music search module (no member is used by the library).
    /// </summary>
    public interface ISearchResult
    {
    }
}
