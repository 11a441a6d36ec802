/*
 * Holds one release group: an identifier and name fixed at construction, plus cover URL, release
 * year and ASIN, which start as empty string or zero and may be set later.
 */
namespace IxroVex.Discography
{
	public class MusicReleaseGroup
	{
		public MusicReleaseGroup(string musicBrainzId, string name)
		{
			this.musicBrainzId = musicBrainzId;
			this.name = name;
			this.UrlToCoverPicture = string.Empty;
			this.ReleaseYear = 0;
			this.ASIN = string.Empty;
		}

		public string MusicBrainzId
		{
			get
			{
				return this.musicBrainzId;
			}
		}

		public string Name
		{
			get
			{
				return this.name;
			}
		}

		public string UrlToCoverPicture { get; set; }
		
		public int ReleaseYear { get; set; }

		public string ASIN { get; set; }

		// Private members
		private string musicBrainzId;

		private string name;
	}
}
