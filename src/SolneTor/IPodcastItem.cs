namespace SolneTor
{
    /// <summary>
    /// a podcast as the post-processing reads it (IPostProcessing.AddPodcastItem)
    /// </summary>
    public interface IPodcastItem
    {
        int Id { get; }
        string Name { get; }
        string Url { get; }
        string Author { get; }
        string Server { get; }
        string ArtworkPath { get; }
    }
}
