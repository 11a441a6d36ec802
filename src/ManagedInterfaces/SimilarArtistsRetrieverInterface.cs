using System.Collections.Generic;

namespace ManagedInterfaces
{
    /// <summary>
    /// A source of artists similar to a given one; the host calls it.
    /// </summary>
    public interface SimilarArtistsRetrieverInterface
    {
        /// <summary>
        /// Given an artist name, returns the artists similar to it as a list.
        /// </summary>
        List<SimilarArtistInterface> Retrieve(string artist);
    }
}
