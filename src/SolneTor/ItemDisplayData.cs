/*
 * Bindable display data of one list row, built on PlayableItem: each setter stores the new value
 * and calls Notify with the property's name, but only when the value differs, so re-assigning the
 * same value raises nothing. Strings compare by value, while ActionsExecutor and the two pictures
 * compare by reference. IsPlayable gates getPlayableItem, and the virtual members let subclasses
 * change Album, PrimaryPicture and AllowFacebookActions.
 */
using System;
using System.Windows.Media;
using GlobalPlayer;

namespace SolneTor
{
    /// <summary>
    /// data of an item shown in the item display (station, podcast, episode, channel, track, ...);
    /// base of every list row
    /// </summary>
    public class ItemDisplayData : PlayableItem
    {
        /// <summary>
        /// Backs IsVideo; subclasses writing the field directly change the value without a
        /// notification.
        /// </summary>
        protected bool hasVideoContent = false;
        /// <summary>
        /// Backs IsEditInDialogEnabled, with the same direct-write rule.
        /// </summary>
        protected bool isEditInDialogEnabled = false;
        /// <summary>
        /// Backs IsReviewed, with the same direct-write rule.
        /// </summary>
        protected bool isReviewed = false;
        protected bool isValidSelection = true;
        /// <summary>
        /// Backs Genre, with the same direct-write rule.
        /// </summary>
        protected string genre;
        protected int bitrate_bps;
        protected string sourceURL;

        /// <summary>
        /// executes the item display actions of the Music Organizer items
        /// </summary>
        public static object MOP_ItemDisplayActionsExecutor { get; set; }

        /// <summary>
        /// Compared by reference in the setter: a different object equal in value still notifies.
        /// </summary>
        private object actionsExecutor;
        public object ActionsExecutor
        {
            get { return actionsExecutor; }
            set
            {
                if (actionsExecutor != value)
                {
                    actionsExecutor = value;
                    // Raised after the field is stored, so a handler reading the property sees the
                    // new value.
                    Notify("ActionsExecutor");
                }
            }
        }

        /// <summary>
        /// Rows start playable; setting false makes getPlayableItem return null.
        /// </summary>
        private bool isPlayable = true;
        public bool IsPlayable
        {
            get { return isPlayable; }
            set
            {
                if (isPlayable != value)
                {
                    isPlayable = value;
                    Notify("IsPlayable");
                }
            }
        }

        /// <summary>
        /// the item to play for this display item; null if it cannot be played
        /// </summary>
        public PlayableItem getPlayableItem()
        {
            // The row itself is the playable item, since the class derives from PlayableItem.
            return IsPlayable ? this : null;
        }

        public bool IsVideo
        {
            get { return hasVideoContent; }
            set
            {
                if (hasVideoContent != value)
                {
                    hasVideoContent = value;
                    Notify("IsVideo");
                }
            }
        }

        private bool isEditable;
        public bool IsEditable
        {
            get { return isEditable; }
            set
            {
                if (isEditable != value)
                {
                    isEditable = value;
                    Notify("IsEditable");
                }
            }
        }

        public bool IsEditInDialogEnabled
        {
            get { return isEditInDialogEnabled; }
            set
            {
                if (isEditInDialogEnabled != value)
                {
                    isEditInDialogEnabled = value;
                    Notify("IsEditInDialogEnabled");
                }
            }
        }

        public bool IsReviewed
        {
            get { return isReviewed; }
            set
            {
                if (isReviewed != value)
                {
                    isReviewed = value;
                    Notify("IsReviewed");
                }
            }
        }

        private string artist;
        public string Artist
        {
            get { return artist; }
            set
            {
                // String != compares contents, so an equal new string raises no notification.
                if (artist != value)
                {
                    artist = value;
                    Notify("Artist");
                }
            }
        }

        private string title;
        public string Title
        {
            get { return title; }
            set
            {
                if (title != value)
                {
                    title = value;
                    Notify("Title");
                }
            }
        }

        private string album;
        /// <summary>
        /// Virtual: an override that doesn't call this setter skips the notification.
        /// </summary>
        public virtual string Album
        {
            get { return album; }
            set
            {
                if (album != value)
                {
                    album = value;
                    Notify("Album");
                }
            }
        }

        public string Genre
        {
            get { return genre; }
            set
            {
                if (genre != value)
                {
                    genre = value;
                    Notify("Genre");
                }
            }
        }

        private int year;
        public int Year
        {
            get { return year; }
            set
            {
                if (year != value)
                {
                    year = value;
                    Notify("Year");
                }
            }
        }

        private string lyrics;
        public string Lyrics
        {
            get { return lyrics; }
            set
            {
                if (lyrics != value)
                {
                    lyrics = value;
                    Notify("Lyrics");
                }
            }
        }

        // object, not ImageSource: keeps the class loadable without PresentationCore (Mono)
        private object primaryPicture;
        public virtual ImageSource PrimaryPicture
        {
            // The cast holds because only the setter writes the field, with an ImageSource or
            // null.
            get { return (ImageSource)primaryPicture; }
            set
            {
                // Reference compare: an equal but distinct image still notifies.
                if (primaryPicture != value)
                {
                    primaryPicture = value;
                    Notify("PrimaryPicture");
                }
            }
        }

        private object bitmapLogo;
        /// <summary>
        /// Same untyped storage and reference compare as PrimaryPicture, but not virtual.
        /// </summary>
        public ImageSource BitmapLogo
        {
            get { return (ImageSource)bitmapLogo; }
            set
            {
                if (bitmapLogo != value)
                {
                    bitmapLogo = value;
                    Notify("BitmapLogo");
                }
            }
        }

        private bool isGreenArrowVisible;
        public bool IsGreenArrowVisible
        {
            get { return isGreenArrowVisible; }
            set
            {
                if (isGreenArrowVisible != value)
                {
                    isGreenArrowVisible = value;
                    Notify("IsGreenArrowVisible");
                }
            }
        }

        private bool isYellowArrowVisible;
        public bool IsYellowArrowVisible
        {
            get { return isYellowArrowVisible; }
            set
            {
                if (isYellowArrowVisible != value)
                {
                    isYellowArrowVisible = value;
                    Notify("IsYellowArrowVisible");
                }
            }
        }

        /// <summary>
        /// whether the item can be liked / shared on Facebook
        /// </summary>
        public virtual bool AllowFacebookActions
        {
            // Off by default; subclasses that support it override.
            get { return false; }
        }
    }
}
