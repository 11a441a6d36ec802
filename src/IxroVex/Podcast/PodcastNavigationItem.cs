using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using jData;

namespace Podcast
{
	/// <summary>
	/// Container for the navigation stack entries in podcast navigation model. 
	/// </summary>
	public class PodcastNavigationItem : IEquatable<PodcastNavigationItem>
	{
		#region Properties
		/// <summary>
		/// Each navigation item is about breadcrumbs that it consist from.
		/// </summary>
		public IEnumerable<PodcastBreadcrumbItem> BreadcrumbsPath { get; private set; }
		#endregion

		/// <summary>
		/// Leaves the path empty, so View returns PodcastView.Empty and CurrentBreadcrumb throws.
		/// </summary>
		protected PodcastNavigationItem()
		{
			BreadcrumbsPath = new List<PodcastBreadcrumbItem>();
		}

		internal PodcastNavigationItem(PodcastBreadcrumbHomeItem breadcrumbHome)
		{
			if (breadcrumbHome == null)
				throw new ArgumentNullException("breadcrumbHome");
			BreadcrumbsPath = new PodcastBreadcrumbItem[] { breadcrumbHome };
		}

		internal PodcastNavigationItem(PodcastBreadcrumbSearchItem breadcrumbSearch)
		{
			if (breadcrumbSearch == null)
				throw new ArgumentNullException("breadcrumbSearch");
			BreadcrumbsPath = new PodcastBreadcrumbItem[] { breadcrumbSearch };
		}

		/// <summary>
		/// Copies the parent's path into a new list before appending, so the parent item keeps its
		/// own path unchanged.
		/// </summary>
		internal PodcastNavigationItem(PodcastNavigationItem navigation, PodcastBreadcrumbItem breadcrumb)
		{
			if ((navigation == null) || (breadcrumb == null))
				throw new ArgumentException("Argument navigation and/or breadcrumb is null!");
			BreadcrumbsPath = new List<PodcastBreadcrumbItem>(navigation.BreadcrumbsPath);
			(BreadcrumbsPath as List<PodcastBreadcrumbItem>).Add(breadcrumb);
		}

		/// <summary>
		/// Keeps the given sequence itself without copying it; it must be non-null and non-empty.
		/// </summary>
		internal PodcastNavigationItem(IEnumerable<PodcastBreadcrumbItem> breadcrumbs)
		{
			if ((breadcrumbs == null) || !breadcrumbs.Any())
				throw new ArgumentException("Invalid argument! \"breadcrumbs\" must NOT be empty!");
			else
				BreadcrumbsPath = breadcrumbs;
		}

		#region Convenient properties
		/// <summary>
		/// Returns the actual podcast view for the bottom breadcrumb element.
		/// </summary>
		internal PodcastView View
		{
			// Any failure, such as an empty path, falls back to PodcastView.Empty instead of
			// throwing.
			get
			{
				try
				{
					return BreadcrumbsPath.Last().View;
				}
				catch( Exception ) {  }
				return PodcastView.Empty;
			}
		}

		/// <summary>
		/// Since breadcrumbs are considered stack, and the last one is the bottom of the stack
		/// a.k.a. the actual breadcrumb that is about the - shape of the navigation - elements.
		/// </summary> 
		public PodcastBreadcrumbItem CurrentBreadcrumb
		{
			// Throws on an empty path, unlike View.
			get { return BreadcrumbsPath.Last(); }
		}
		#endregion

		#region Comparition members
		public override int GetHashCode()
		{
			// Order-sensitive fold: hashes a then b give ((0 * 397) ^ a) * 397 ^ b = a * 397 ^ b,
			// so reordered paths usually hash differently.
			return BreadcrumbsPath.Aggregate(0, (hashCode, breadcrumb) => hashCode * 397 ^ breadcrumb.GetHashCode());
		}

		/// <summary>
		/// Equal only when both paths hold equal breadcrumbs in the same order and both items
		/// report equal views.
		/// </summary>
		public bool Equals(PodcastNavigationItem other)
		{
			return ((other != null)
				&& BreadcrumbsPath.SequenceEqual(other.BreadcrumbsPath)
				&& View.Equals(other.View));
		}

		public override bool Equals(object other)
		{
			return ((other != null) && (other is PodcastNavigationItem) && Equals(other as PodcastNavigationItem));
		}
		#endregion
	}
}
