/*
 * Holds the list filter settings as bindable properties: a text filter plus six enum-valued
 * choices. Each enum is also exposed as bool option properties, one per value, so a group of radio
 * buttons can bind to the same setting. The enum setter is the single point of change and raises
 * notifications for the enum and every option in its group, so all buttons of a group refresh
 * together. The option setters only forward a true value to it.
 */
using System.Windows;
using ManagedInterfaces;

namespace MOP
{
    public class MoFiltersViewModel : BindableObject
    {
        protected EFilterTextType filterTextType = EFilterTextType.SongsArtistsAlbums;
        protected string filterText        = string.Empty;
        protected EShowAudioVideoType showAudioVideoType   = EShowAudioVideoType.ShowAll;

        protected EShowTormeraMyMusicType showTormeraMyMusic   = EShowTormeraMyMusicType.ShowAll;
        protected EShowReviewedType showReviewed   = EShowReviewedType.ShowAll;

        protected EShowPurchasedRecordedType showPurchasedAndRecorded = EShowPurchasedRecordedType.ShowAll;
        /// <summary>
        /// Unlike the other groups, these two start narrowed: hidden items are left out and only
        /// media entries are shown.
        /// </summary>
        protected EShowHiddenType showHidden       = EShowHiddenType.ShowNotHiddenOnly;
        protected EShowMediaType showMedia        = EShowMediaType.ShowMediaOnly;

        public EFilterTextType FilterTextType
        {
            get { return filterTextType; }
            set { SetAndNotify<EFilterTextType>(ref filterTextType, value, "FilterTextType"); }
        }

        public string FilterText
        {
            get { return filterText; }
            // FilterText has no option properties; SetAndNotify alone handles storage and the
            // change notice.
            set { SetAndNotify(ref filterText, value, "FilterText"); }
        }

        public EShowAudioVideoType ShowAudioVideoType
        {
            get { return showAudioVideoType; }
            set
            {
                // Equal values are ignored, so repeating a choice raises no notifications.
                if (showAudioVideoType != value)
                {
                    showAudioVideoType = value;
                    Notify("ShowAudioVideoType");
                    // Every option in the group is notified, not just the old and new ones, since
                    // each option's answer is derived from this one field.
                    Notify("ShowAudioVideoAllOption");
                    Notify("ShowAudioOnlyOption");
                    Notify("ShowVideoOnlyOption");
                    Notify("ShowNonAudioVideoOnlyOption");
                }
            }
        }

        public bool ShowAudioVideoAllOption
        {
            // Each option getter is a plain comparison with the stored value, so at most one
            // option of a group reads true.
            get { return showAudioVideoType == EShowAudioVideoType.ShowAll; }
            // A false write, such as one from a radio button losing its check, changes nothing;
            // only setting an option to true selects its value, so an option can't be turned off
            // directly.
            set { if (value) ShowAudioVideoType = EShowAudioVideoType.ShowAll; }
        }

        public bool ShowAudioOnlyOption
        {
            get { return showAudioVideoType == EShowAudioVideoType.ShowAudioOnly; }
            set { if (value) ShowAudioVideoType = EShowAudioVideoType.ShowAudioOnly; }
        }

        public bool ShowVideoOnlyOption
        {
            get { return showAudioVideoType == EShowAudioVideoType.ShowVideoOnly; }
            set { if (value) ShowAudioVideoType = EShowAudioVideoType.ShowVideoOnly; }
        }

        public bool ShowNonAudioVideoOnlyOption
        {
            get { return showAudioVideoType == EShowAudioVideoType.ShowNonAudioVideoOnly; }
            set { if (value) ShowAudioVideoType = EShowAudioVideoType.ShowNonAudioVideoOnly; }
        }

        /// <summary>
        /// Three values, three options; a new enum value needs its own option property and its own
        /// Notify call here.
        /// </summary>
        public EShowTormeraMyMusicType ShowTormeraMyMusic
        {
            get { return showTormeraMyMusic; }
            set
            {
                if (showTormeraMyMusic != value)
                {
                    showTormeraMyMusic = value;
                    Notify("ShowTormeraMyMusic");
                    Notify("ShowTormeraMyMusicAllOption");
                    Notify("ShowTormeraOnlyOption");
                    Notify("ShowMyMusicOnlyOption");
                }
            }
        }

        public bool ShowTormeraMyMusicAllOption
        {
            get { return showTormeraMyMusic == EShowTormeraMyMusicType.ShowAll; }
            set { if (value) ShowTormeraMyMusic = EShowTormeraMyMusicType.ShowAll; }
        }

        public bool ShowTormeraOnlyOption
        {
            // Setting ShowTormeraOnlyOption to true while ShowTormeraMyMusic is already
            // ShowTormeraOnly does nothing, because the enum setter sees an equal value.
            get { return showTormeraMyMusic == EShowTormeraMyMusicType.ShowTormeraOnly; }
            set { if (value) ShowTormeraMyMusic = EShowTormeraMyMusicType.ShowTormeraOnly; }
        }

        public bool ShowMyMusicOnlyOption
        {
            get { return showTormeraMyMusic == EShowTormeraMyMusicType.ShowMyMusicOnly; }
            set { if (value) ShowTormeraMyMusic = EShowTormeraMyMusicType.ShowMyMusicOnly; }
        }

        public EShowReviewedType ShowReviewed
        {
            get { return showReviewed; }
            set
            {
                if (showReviewed != value)
                {
                    showReviewed = value;
                    Notify("ShowReviewed");
                    // Same compare, store, then notify sequence as ShowAudioVideoType, here with
                    // the enum and its three options.
                    Notify("ShowReviewedAllOption");
                    Notify("ShowReviewedOnlyOption");
                    Notify("ShowNotReviewedOnlyOption");
                }
            }
        }

        public bool ShowReviewedAllOption
        {
            get { return showReviewed == EShowReviewedType.ShowAll; }
            set { if (value) ShowReviewed = EShowReviewedType.ShowAll; }
        }

        public bool ShowReviewedOnlyOption
        {
            get { return showReviewed == EShowReviewedType.ShowReviewedOnly; }
            set { if (value) ShowReviewed = EShowReviewedType.ShowReviewedOnly; }
        }

        public bool ShowNotReviewedOnlyOption
        {
            get { return showReviewed == EShowReviewedType.ShowNotReviewedOnly; }
            set { if (value) ShowReviewed = EShowReviewedType.ShowNotReviewedOnly; }
        }

        public EShowPurchasedRecordedType ShowPurchasedAndRecorded
        {
            get { return showPurchasedAndRecorded; }
            set
            {
                // Here the equality check lives in SetAndNotify: the four option notifications
                // follow only when it returns true.
                if (SetAndNotify<EShowPurchasedRecordedType>(ref showPurchasedAndRecorded, value, "ShowPurchasedAndRecorded"))
                {
                    Notify("ShowPurchasedAndRecordedAllOption");
                    Notify("ShowPurchasedOnlyOption");
                    Notify("ShowNotPurchasedAndRecordedOnlyOption");
                    Notify("ShowNotPurchasedAndNotRecordedOnlyOption");
                }
            }
        }

        public bool ShowPurchasedAndRecordedAllOption
        {
            // Option getters read the field directly, so they reflect changes made through the
            // enum property or through any other option.
            get { return showPurchasedAndRecorded == EShowPurchasedRecordedType.ShowAll; }
            set { if (value) ShowPurchasedAndRecorded = EShowPurchasedRecordedType.ShowAll; }
        }

        public bool ShowPurchasedOnlyOption
        {
            get { return showPurchasedAndRecorded == EShowPurchasedRecordedType.ShowPurchasedOnly; }
            set { if (value) ShowPurchasedAndRecorded = EShowPurchasedRecordedType.ShowPurchasedOnly; }
        }

        public bool ShowNotPurchasedAndRecordedOnlyOption
        {
            get { return showPurchasedAndRecorded == EShowPurchasedRecordedType.ShowNotPurchasedAndRecordedOnly; }
            set { if (value) ShowPurchasedAndRecorded = EShowPurchasedRecordedType.ShowNotPurchasedAndRecordedOnly; }
        }

        public bool ShowNotPurchasedAndNotRecordedOnlyOption
        {
            get { return showPurchasedAndRecorded == EShowPurchasedRecordedType.ShowNotPurchasedAndNotRecordedOnly; }
            set { if (value) ShowPurchasedAndRecorded = EShowPurchasedRecordedType.ShowNotPurchasedAndNotRecordedOnly; }
        }

        public EShowHiddenType ShowHidden
        {
            get { return showHidden; }
            set
            {
                // Two options for two values; because the default is ShowNotHiddenOnly,
                // ShowNotHiddenOnlyOption starts true.
                if (SetAndNotify<EShowHiddenType>(ref showHidden, value, "ShowHidden"))
                {
                    Notify("ShowHiddenAllOption");
                    Notify("ShowNotHiddenOnlyOption");
                }
            }
        }

        public bool ShowHiddenAllOption
        {
            get { return showHidden == EShowHiddenType.ShowAll; }
            // Setting this to true switches ShowHidden to ShowAll, which in turn notifies both
            // option properties.
            set { if (value) ShowHidden = EShowHiddenType.ShowAll; }
        }

        public bool ShowNotHiddenOnlyOption
        {
            get { return showHidden == EShowHiddenType.ShowNotHiddenOnly; }
            set { if (value) ShowHidden = EShowHiddenType.ShowNotHiddenOnly; }
        }


        public EShowMediaType ShowMedia
        {
            get { return showMedia; }
            set
            {
                // Same two-option scheme; ShowMediaOnlyOption starts true because showMedia
                // defaults to ShowMediaOnly.
                if (SetAndNotify<EShowMediaType>(ref showMedia, value, "ShowMedia"))
                {
                    Notify("ShowMediaAllOption");
                    Notify("ShowMediaOnlyOption");
                }
            }
        }

        public bool ShowMediaAllOption
        {
            get { return showMedia == EShowMediaType.ShowAll; }
            // Example: with both options bound to radio buttons, checking the first sets ShowMedia
            // to ShowAll, and the false the second button then writes is ignored.
            set { if (value) ShowMedia = EShowMediaType.ShowAll; }
        }

        public bool ShowMediaOnlyOption
        {
            get { return showMedia == EShowMediaType.ShowMediaOnly; }
            set { if (value) ShowMedia = EShowMediaType.ShowMediaOnly; }
        }
    }
}
