/*
 * Models one similar-artist entry as a name paired with a float similarity score, exposed through
 * SimilarArtistInterface. ToString yields only the name, and equality against any
 * SimilarArtistInterface requires both values to match.
 */
using System;
using BelsaTra.Utils;

using System.Web;
using System.Net.NetworkInformation;
using jData;

using ManagedInterfaces;

using BelsaTra.BaseServices;

using System.Windows.Media.Animation;

namespace IxroVex.SimilarArtists
{
    public class SimilarArtistsServer: SimilarArtistInterface, IEquatable<SimilarArtistInterface>
    {
        public SimilarArtistsServer()
        {
            this.Name = string.Empty;
            this.Similarity = 0;
        }

        public SimilarArtistsServer(string name, float similarity)
        {
            this.Name = name;
            this.Similarity = similarity;
        }


        public string Name { get; set; }
        public float Similarity { get; set; }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Names compare ordinally and case-sensitively, and scores compare as exact floats, so
        /// "Abba"/0.5f differs from "abba"/0.5f and from "Abba"/0.50001f; null gives false.
        /// </summary>
        public virtual bool Equals (SimilarArtistInterface obj)
        {
            if (obj != null)
            {
                if (obj.Name == this.Name &&
                    obj.Similarity == this.Similarity)
                    return true;
                else
                    return false;
            }
            else
                return false;
        }
    }


}
