/*
 * Represents a DVD chosen for ripping as a non-playable video entry that carries drive, volume,
 * selected title and audio language, and derives its shown name from the title.
 */
using ManagedInterfaces;

namespace SolneTor
{
	/// <summary>
	/// A dummy playlist item comparable to VideoCdTrackDisplayItem
	/// </summary>
	public class DvdRipperDisplayItem : ItemDisplayData
	{
		private int selectedDvdTitle = -1;
		public DvdRipperDisplayItem()
		{
			hasVideoContent = true;
			IsPlayable = false;
		}

		public string DriveLetter { get; set; }
		public string VolumeName { get; set; }
		public int SelectedDvdTitle
		{
			get { return selectedDvdTitle; }
			set
			{
				if (selectedDvdTitle != value)
				{
					selectedDvdTitle = value;
					// The index is zero-based and the name one-based, so 0 becomes "Title 1"; the
					// initial -1 leaves both names unset until another index is given.
					Headline = PlayerDisplayName = string.Format("Title {0}", selectedDvdTitle + 1);
				}
			}
		}
		public int Chapter { get { return -1; } }
		public string AudioLanguage { get; set; }
		public string SubtitleLanguage { get { return string.Empty; } }
	}
}
