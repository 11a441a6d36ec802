namespace SearchMusic
{
    /// <summary>
    /// A track of a music search result (no member is used by the library).
    /// </summary>
    public interface ITrack
    {
    }
}
