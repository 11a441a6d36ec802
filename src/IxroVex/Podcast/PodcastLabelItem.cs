/*
 * Describes one podcast label entry for display, built from explicit strings, from a static text
 * entry, or from a label record whose logo path is resolved against the current best server. Only
 * label-built items are marked navigable. Two items are equal when Name and Target match, and the
 * hash combines the same two fields, so set and dictionary lookups agree with Equals.
 */
using System;
using jData;
using IxroVex.Utils;
using System.Web;

namespace Podcast
{
	public class PodcastLabelItem : ManagedInterfaces.BindableObject
	{
		#region Properties
		public bool IsNavigable { get; private set; }
		public bool IsPlaceholder { get; private set; }
		public string Target { get; private set; }
		public string Name { get; private set; }
		public int Count { get; private set; }
		public CachedImage Logo { get; private set; }
		#endregion

		#region Construction/Destruction
		/// <summary>
		/// IsNavigable and IsPlaceholder keep their default false here.
		/// </summary>
		public PodcastLabelItem(string target, string name, string logo)
		{
			Target = target;
			Name = name;
			Logo = InitializeLogo(logo);
		}

		~PodcastLabelItem()
		{
		}

		internal PodcastLabelItem(jData.Static jStatic)
		{
			IsNavigable = false;
			IsPlaceholder = false;
			Target = string.Empty;
			Name = jStatic.Text;
			Logo = new CachedImage(string.Empty, string.Empty);
		}

		internal PodcastLabelItem(jData.Label jLabel)
		{
			IsNavigable = true;
			// Any Placeholder value of 1 or more marks the item as a placeholder.
			IsPlaceholder = jLabel.Placeholder >= 1;
			Target = jLabel.Target;
			Name = jLabel.Text;
			Logo = InitializeLogo(jLabel.Logo);
		}

		private CachedImage InitializeLogo(string logo)
		{
			if (!string.IsNullOrEmpty(logo))
			{
				try
				{
					// The server's scheme, host and port are kept and its path is replaced by the
					// logo path; if building the URI throws, the empty image below is used
					// instead.
					UriBuilder uriBuilder = new UriBuilder(IxroVex.TormeraViewServers.BestServer);
					uriBuilder.Path = logo;
					return new CachedImage(logo, uriBuilder.Uri.AbsoluteUri);
				}
				catch( Exception ) {  }
			}
			return new CachedImage(string.Empty, string.Empty);
		}
		#endregion

		#region Operators, IComparable support and overrides
		public override int GetHashCode()
		{
			// Multiplication binds before XOR; for example, a name hash of 1 and a target hash of
			// 2 give (1*397)^2 = 399. Name and Target must be non-null here and in Equals.
			return Name.GetHashCode() * 397 ^ Target.GetHashCode();
		}

		public bool Equals(PodcastLabelItem other)
		{
			return ((other != null)
				&& Name.Equals(other.Name)
				&& Target.Equals(other.Target));
		}

		public override bool Equals(object other)
		{
			return (other is PodcastLabelItem) && Equals(other as PodcastLabelItem);
		}
		#endregion
	}
}
