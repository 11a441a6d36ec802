/*
 * Provides bindable list items for the mini player. MiniPlayerBaseItem keeps the item type, text
 * and checked state. Changing the type also recomputes whether the item may be edited in a dialog.
 * MiniPlayerItem adds quality, duration, a display name and a text colour. Changing the quality
 * recomputes IsReviewed. RedrawItem raises the display notifications again so the views refresh
 * without any value changing.
 */
using System;
using System.Windows.Controls;
using ManagedInterfaces;
using System.Windows;
using Utils;

namespace MOP
{
	/// <summary>
	/// Base class for all items that are cathegraized by type - as playlist
	/// </summary>
	public class MiniPlayerBaseItem : SolneTor.ItemDisplayData
	{

		public IntPtr uvViewItem;

		/// <summary>
		/// Search results and downloading items, audio or video, return false; every other type
		/// returns true.
		/// </summary>
		public static bool TypeAllowsEditInDialog(ItemTypes itemType)
		{
			switch (itemType)
			{
				case ItemTypes.AudioSearchResult:
				case ItemTypes.VideoSearchResult:
				case ItemTypes.AudioDownloading:
				case ItemTypes.VideoDownloading:
					return false;
				default: return true;
			};
		}

		public virtual void RedrawItem()
		{
			Notify("ItemType");
			Notify("ItemText");
		}
		protected ItemTypes itemType;

		public virtual ItemTypes ItemType { 
            get { return itemType; }
            set
            {
                if (itemType != value)
                {
                    itemType = value;
                    Notify("ItemType");
                    // Runs only when the type really changes, so the edit flag follows the type.
                    IsEditInDialogEnabled = TypeAllowsEditInDialog(itemType);
                }
            }
        }
		
		public virtual string ItemTypeToolTip { get { return String.Empty; } }

		public virtual string ItemText
		{
			// The text is stored in the inherited Headline, so ItemText and Headline always hold
			// the same value.
			get { return Headline; }
			set
			{
				if (Headline != value)
				{
					Headline = value;
					Notify("ItemText");
				}
			}
		}
		
        protected bool isChecked;
        
        public virtual bool IsChecked
		{
			get { return isChecked; }
			set
			{
				if (isChecked != value)
				{
					isChecked = value;
					Notify("IsChecked");
				}
			}
		}
	}

	public class MiniPlayerItem : MiniPlayerBaseItem
	{
		public override void RedrawItem()
		{
			base.RedrawItem();
			// Recomputes IsReviewed from the current quality as part of the redraw.
			UpdateQualityIcon();
			Notify("SongDuration");
		}

		QualityTypes quality;

		public void UpdateQualityIcon()
		{
			Notify("Quality");
			// IsReviewed is derived and is true only for the Reviewed quality.
			IsReviewed = Quality == QualityTypes.Reviewed;
		}
		public virtual QualityTypes Quality
		{
			get { return quality; }
			set
			{
				if (quality != value)
				{
					quality = value;
					UpdateQualityIcon();
				}
			}
		}

		public virtual string QualityToolTip { get { return String.Empty; } }
		
		protected string songDuration;
		public virtual string SongDuration
		{ 
			get { return songDuration; }
			set
			{
				if (songDuration != value)
				{
					songDuration = value;
					Notify("SongDuration");
				}
			}
		}

		public override string PlayerDisplayName 
		{ 
			get 
			{
                // Falls back to ItemText only when both are empty. If just one is set, the result
                // still has the separator, e.g. Artist "X" with an empty Title gives "X - ".
                if (String.IsNullOrEmpty(Artist) && String.IsNullOrEmpty(Title))
					return ItemText;
				return Artist + " - " + Title; 
			}
			// Assignments are ignored, because the name is always computed from Artist and Title.
			set
			{
			}
		}
		protected ItemTextColorType textColorType;
		
		public virtual ItemTextColorType TextColorType { 
			get { return textColorType; }
			// Unlike the other setters, this one notifies even when the value does not change.
			set { textColorType = value; Notify("TextColorType"); }
		}
	}
}
