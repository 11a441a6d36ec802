/*
 * Holds a similar artist's name, image address, similarity and weight; only the constructor
 * range-checks the two scores.
 */
namespace NewArtistBrowser
{
    public class SimilarArtist
    {
        public SimilarArtist(string name, double similarity, double weight)
        {
            this.Name = name;
            this.Similarity = checkValidity(similarity);
            this.Weight = checkValidity(weight);
        }

        public string Name { get; private set; }
        public string ImageUriString { get; set; }

        public double Similarity { get; set; }

        public double Weight { get; set; }

        /// <summary>
        /// Values outside 0..1 become 0.5; for example, 1.3 gives 0.5 while 0.7 stays 0.7.
        /// </summary>
        private double checkValidity(double value)
        {
            if (value < 0.0 || value > 1.0) 
            {
                return 0.5;
            }
            else
            {
                return value;
            }
        }
    }
}
