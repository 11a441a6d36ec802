/*
 * Read-only view of one similar artist: its name and a similarity score.
 */
namespace ManagedInterfaces
{
    public interface SimilarArtistInterface
    {
        string Name { get; }
        float Similarity { get; }
    }
}
