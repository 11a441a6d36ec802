/*
 * Orders similar artists by Similarity from highest to lowest, for use as the comparer in a sort.
 */
using System.Collections.Generic;
using ManagedInterfaces;

namespace IxroVex.SimilarArtists
{
    /// <summary>
    /// Sorting the similar artists by similarity in descending order
    /// </summary>
    public class SortSimilarArtistsBySimilarity : IComparer<SimilarArtistInterface>
    {
        /// <summary>
        /// Returns 1 when obj1 is less similar, so it sorts after obj2; for example, 0.3 against
        /// 0.8 gives 1.
        /// </summary>
        public virtual int Compare(SimilarArtistInterface obj1, SimilarArtistInterface obj2)
        {
            if (obj1.Similarity < obj2.Similarity)
            {
                return 1;
            }
            else if (obj1.Similarity > obj2.Similarity)
            {
                return -1;
            }
            else
            {
                return 0;
            }
        }
    }
}
