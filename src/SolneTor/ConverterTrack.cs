using System;
using System.Xml.Serialization;
using System.IO;

using ManagedInterfaces;

namespace SolneTor
{
    /// <summary>
    /// Represents a track to convert
    /// </summary>
    public class ConverterTrack : ItemDisplayData, Converter.IConverterTrack
    {
        #region fields
        private string filePath;
        private bool isProtected;
        private bool isAudioBook;
        #endregion

        /// <summary>
        /// Creates an initialized instance
        /// </summary>
        public ConverterTrack()
        {
            // The properties are set rather than the fields, so the file name display and the
            // playability rules apply.
            FilePath = string.Empty;
            HasVideo = false;
            IsProtected = false;
            IsAudioBook = false;
        }

        /// <summary>
        /// Creates an initialized instance
        /// </summary>
        public ConverterTrack(string filePath, bool hasVideo, bool isProtected, bool isAudioBook)
        {
            FilePath = filePath;
            HasVideo = hasVideo;
            IsProtected = isProtected;
            IsAudioBook = isAudioBook;
        }

        /// <summary>
        /// the path and name of the file
        /// </summary>
        public string FilePath
        {
            get
            {
                return filePath;
            }
            set
            {
                // Setting the file path will also update the displayed filename
                filePath = value;
                // Both names become the file name part, so C:\music\a.mp3 shows as a.mp3.
                Headline = PlayerDisplayName = Path.GetFileName(value);
            }
        }

        /// <summary>
        /// Does this Track contain a video?
        /// </summary>
        public bool HasVideo
        {
            get
            {
                return hasVideoContent;
            }
            set
            {
                hasVideoContent = value;
            }
        }

        /// <summary>
        /// If the track has DRM protection, this should be true
        /// </summary>
        public bool IsProtected
        {
            get
            {
                return isProtected;
            }
            set
            {
                isProtected = value;
                // True forces the track unplayable. Setting false never makes it playable again.
                if (value)
                {
                    IsPlayable = false;
                }
            }
        }

        /// <summary>
        /// If the track is an audio book, this should be true
        /// </summary>
        public bool IsAudioBook
        {
            get
            {
                return isAudioBook;
            }
            set
            {
                isAudioBook = value;
                // As with IsProtected, true makes the track unplayable and false leaves IsPlayable
                // unchanged.
                if (value)
                {
                    IsPlayable = false;
                }
            }
        }
    }
}
