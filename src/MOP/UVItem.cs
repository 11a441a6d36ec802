/*
 * Holds one list entry as a bindable set of display fields, each setter raising a change
 * notification through SetAndNotify, along with a tree of child items and a native pointer. String
 * fields start empty instead of null. update lets a subclass that overrides the TextColorType
 * getter push a newly computed colour into the stored field, so bindings are notified.
 */
using ManagedInterfaces;
using System;
using System.Collections.Generic;

namespace MOP
{
    public class UVItem : BindableObject
    {
        /// <summary>
        /// Raw native handle kept as a public field; nothing in this class reads or releases it.
        /// </summary>
        public IntPtr uvItemNative;

        public string Text { get { return text; } set { SetAndNotify(ref text, value, "Text"); } }
        protected ItemTypes type;
        public ItemTypes Type { get { return type; } set { SetAndNotify<ItemTypes>(ref type, value, "Type"); } }
        protected ItemActions action;
        public ItemActions Action { get { return action; } set { SetAndNotify<ItemActions>(ref action, value, "Action"); } }

        public string Artist { get { return artist; } set { SetAndNotify(ref artist, value, "Artist"); } }

        public string Album { get { return album; } set { SetAndNotify(ref album, value, "Album"); } }

        public string Year { get { return year; } set { SetAndNotify(ref year, value, "Year"); } }

        public string TrackNumber { get { return trackNumber; } set { SetAndNotify(ref trackNumber, value, "TrackNumber"); } }

        public string Genre { get { return genre; } set { SetAndNotify(ref genre, value, "Genre"); } }

        public string SongDuration { get { return songDuration; } set { SetAndNotify(ref songDuration, value, "SongDuration"); } }

        protected QualityTypes quality;
        public QualityTypes Quality { get { return quality; } set { SetAndNotify<QualityTypes>(ref quality, value, "Quality"); } }
        /// <summary>
        /// The base class returns an empty tooltip; being virtual, it can be overridden to describe
        /// the quality.
        /// </summary>
        public virtual string QualityToolTip { get { return string.Empty; } }

        public string RecordingTime { get { return recordingTime; } set { SetAndNotify(ref recordingTime, value, "RecordingTime"); } }

        public string Bitrate { get { return bitrate; } set { SetAndNotify(ref bitrate, value, "Bitrate"); } }

        public string Size { get { return size; } set { SetAndNotify(ref size, value, "Size"); } }

        public string Path { get { return path; } set { SetAndNotify(ref path, value, "Path"); } }

        public string Source { get { return source; } set { SetAndNotify(ref source, value, "Source"); } }

        protected string coverPath;
        public string CoverPath { get { return coverPath; } set { SetAndNotify(ref coverPath, value, "CoverPath"); } }

        protected ItemTextColorType textColorType;
        public virtual ItemTextColorType TextColorType { get { return textColorType; } set { SetAndNotify<ItemTextColorType>(ref textColorType, value, "TextColorType"); } }

        protected string text = string.Empty;
        protected string artist = string.Empty;
        protected string album = string.Empty;
        protected string year = string.Empty;
        protected string trackNumber = string.Empty;
        protected string genre = string.Empty;
        protected string songDuration = string.Empty;
        protected string recordingTime = string.Empty;
        protected string bitrate = string.Empty;
        protected string size = string.Empty;
        protected string path = string.Empty;
        protected string source = string.Empty;
        /// <summary>
        /// Defaults to true; unlike the other properties, its setter raises no change notification.
        /// </summary>
        protected bool isPlayable = true;
        public bool IsPlayable { get { return isPlayable; } set { isPlayable = value; } }

        /// <summary>
        /// Created once and exposed read-only, so callers fill the existing list rather than
        /// replacing it.
        /// </summary>
        protected UVItemList children = new UVItemList();
        public UVItemList Children { get { return children; } }

        // --------------------------------------------------------------------
        public void update()
        {
            // Reads through the virtual getter, which a subclass may compute, and compares the
            // result with the stored field. Only a difference goes through the setter, so a
            // notification fires just when the colour really changed; in this base class the two
            // are equal and nothing happens.
            ItemTextColorType tct = TextColorType;
            if (textColorType != tct)
                TextColorType = tct;
        }
    }

    public class UVItemList : List<UVItem> { }
}
