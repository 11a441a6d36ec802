using System;
using ManagedInterfaces;

namespace GlobalPlayer
{
    /// <summary>
    /// an item the global player can play; base of every displayed item (SolneTor.ItemDisplayData)
    /// </summary>
    public class PlayableItem : BindableObject
    {
        /// <summary>
        /// stands for "nothing is playing"; never playing itself
        /// </summary>
        public static readonly PlayableItem DummyItem;

        static PlayableItem()
        {
            DummyItem = new PlayableItem();
            DummyItem.id4Logging = "DUMMY ITEM";
        }

        protected string id4Logging;

        /// <summary>
        /// name of the item in log lines
        /// </summary>
        public string Id4Logging
        {
            get { return (id4Logging != null) ? id4Logging : Headline; }
        }

        private bool isPlaying;
        public virtual bool IsPlaying
        {
            get { return isPlaying; }
            set
            {
                if (isPlaying != value)
                {
                    isPlaying = value;
                    Notify("IsPlaying");
                }
            }
        }

        private string headline;
        public virtual string Headline
        {
            get { return headline; }
            set
            {
                if (headline != value)
                {
                    headline = value;
                    Notify("Headline");
                }
            }
        }

        private string playerDisplayName;
        public virtual string PlayerDisplayName
        {
            get { return playerDisplayName; }
            set
            {
                if (playerDisplayName != value)
                {
                    playerDisplayName = value;
                    Notify("PlayerDisplayName");
                }
            }
        }

        private bool playbackErrorOccured;
        public bool PlaybackErrorOccured
        {
            get { return playbackErrorOccured; }
            set
            {
                if (playbackErrorOccured != value)
                {
                    playbackErrorOccured = value;
                    Notify("PlaybackErrorOccured");
                }
            }
        }

        /// <summary>
        /// the display item of this playable item; null if it has none (DummyItem)
        /// </summary>
        public SolneTor.ItemDisplayData getDisplayItem()
        {
            return this as SolneTor.ItemDisplayData;
        }
    }
}
