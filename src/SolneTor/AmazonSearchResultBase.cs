/*
 * Abstract base for store search results shown as display items. It answers the ISearchResult
 * members with fixed values: not a slideshow, no clip UID or path, rating -1, and flagged as an
 * Amazon result. The favicon comes from the subclass the first time it is read and is cached.
 * Album accepts only the first non-empty value.
 */
using System;
using SearchMusic;
using SolneTor;

namespace SolneTor
{
	public abstract class AmazonSearchResultBase : ItemDisplayData, ISearchResult 
	{
		private ManagedItemState tormeraItem;

		protected AmazonSearchResultBase() {
			tormeraItem = new ManagedItemState();
		}
	    public string NormalizedTitle { get; protected set; }

	    /// <summary>
	    /// Static, so the first favicon computed by any subclass is cached and returned for all
	    /// subclasses.
	    /// </summary>
	    private static string favIcon = String.Empty;
		public string Plugin { get { return sourceURL; } }
		public bool IsSlideshow { get {return false;} }
		public string ClipUID { get { return null;} }
		public ManagedItemState TormeraItem { get { return tormeraItem; } }
		public bool IsMusicCollectionSearchResult { get { return false; } }
		public bool IsAmazonSearchResult { get { return true; } }

		public string Path {
            get { return String.Empty; }
		}
		protected abstract string getAmazonFavIcon ();
		public int Rating { get { return -1; } }
		public string FavIcon {
			get {
				// Reloads while the cache is null or empty, so an empty result from
				// getAmazonFavIcon is requested again on the next read.
				if(String.IsNullOrEmpty(favIcon)) 
					favIcon = getAmazonFavIcon ();
				return favIcon;
			}
		}

		public string Display { get { return Title; } } 
		public ITrack Track { get; set; }
		public string Price { get; set; }
		public bool IsAlbum;
		public int NumberOfTracks;
		public string PreviewURL;
		public string DetailUrl { get; protected set; }

		//override to avoid adding album details when track doesn't have it
		public override string Album
		{
			get
			{
				return base.Album;
			}
			set
			{
				// Once the album is non-empty, later assignments are ignored, even different ones.
				if (String.IsNullOrEmpty( base.Album))
				{ 
					base.Album = value;
				}
			}
		}

		public string ASIN { get; set; }
	}
}
