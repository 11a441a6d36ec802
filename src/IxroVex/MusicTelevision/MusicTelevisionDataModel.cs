/*
 * Defines the music-television list model: a common item type, a header entry and a channel entry,
 * plus a model holding three observable channel collections. TelevisionChannel keeps its channel
 * data in private-set properties, some of which are stored in base ItemDisplayData members.
 * MakeLogo loads a channel's logo image lazily from a per-user disk cache and downloads it on a
 * miss. Changes of play state on a channel report play and stop events, with the listening time in
 * seconds. The model seeds its favorites collection with a header item, so the favorites list
 * mixes a header with channels.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;

using System.Windows.Media;
using System.Windows;
using System.ComponentModel;

using System.Net;
using System.IO;

using ManagedInterfaces;
using IxroVex;
using SolneTor;
using BelsaTra.Utils;
namespace MusicTelevision
{
    /// <summary>
    /// Common base so that headers and channels can share one observable collection, as the
    /// favorites list does.
    /// </summary>
    public class TelevisionGenericItem : ItemDisplayData, IEquatable<TelevisionGenericItem>
    {
        #region IEquatable<TelevisionGenericItem> Members

        /// <summary>
        /// Any two headers compare equal, whatever their state. Two channels compare equal when
        /// both URL and Name match. A header never equals a channel, a channel never equals a
        /// header, and a null argument never equals anything.
        /// </summary>
        public bool Equals(TelevisionGenericItem tgi)
        {
            if (this is TelevisionHeader)
            {
                return tgi is TelevisionHeader;
            }
            TelevisionChannel tc1 = this as TelevisionChannel;
            TelevisionChannel tc2 = tgi as TelevisionChannel;
            if ((tc1 == null) || (tc2 == null))
            {
                return false;
            }
            return (tc1.URL == tc2.URL) && (tc1.Name == tc2.Name);
        }

        #endregion
    }
    /// <summary>
    /// Header entry for a channel list; ChildrenCount raises a change notification only when the
    /// value actually changes.
    /// </summary>
    public class TelevisionHeader : TelevisionGenericItem
    {
        private int childrenCount;
        public int ChildrenCount
        {
            get
            {
                return childrenCount;
            }
            set
            {
                if (value != childrenCount)
                {
                    childrenCount = value;
                    this.Notify("ChildrenCount");
                }
            }
        }
    }

    public class TelevisionChannel : TelevisionGenericItem
    {
        /// <summary>
        /// Takes every channel field directly; Logo is not a parameter and starts null until
        /// MakeLogo is called.
        /// </summary>
        public TelevisionChannel(
            string name, string genre, string countryCode, string url, double rating, string description, string logoURL, 
            eChannelSource channelSource, bool needsScroll, int xOffset, int yOffset, int xVideoSize, int yVideoSize,
            int xMinTotalSize, int yMinTotalSize
            )
        {
            initChannel(name, genre, countryCode, url, rating, 
                description, logoURL, channelSource, needsScroll, xOffset, yOffset,
                xVideoSize, yVideoSize, 
                xMinTotalSize, yMinTotalSize
                );
        }
        /// <summary>
        /// Copies the fields of another channel, but not its loaded Logo, IsFavorite or play state,
        /// so the copy has to build its own logo.
        /// </summary>
        public TelevisionChannel(TelevisionChannel chOld)
        {
            initChannel(
                chOld.Name, chOld.Genre, chOld.CountryCode, chOld.URL, chOld.Rating,
                chOld.Description, chOld.LogoURL, chOld.ChannelSource, chOld.NeedsScroll, chOld.XOffset, chOld.YOffset,
                chOld.XVideoSize, chOld.YVideoSize, 
                chOld.XMinTotalSize, chOld.YMinTotalSize
            );
        }
        /// <summary>
        /// Shared by both constructors so that they set the same fields; it also marks the item as
        /// having video content.
        /// </summary>
        private void initChannel(string name, string genre, string countryCode, string url, double rating,
            string description, string logoURL, eChannelSource channelSource, bool needsScroll, int xOffset, int yOffset,
            int xVideoSize, int yVideoSize, 
            int xMinTotalSize, int yMinTotalSize
        )
        {
            Name = name;
            // Assigns the backing field directly, since no settable Genre property is used here.
            this.genre = genre;
            CountryCode = countryCode;
            URL = url;
            Rating = rating;
            Description = description;
            LogoURL = logoURL;
            Logo = null; // make when needed
            ChannelSource = channelSource;
            NeedsScroll = needsScroll;
            XOffset = xOffset;
            YOffset = yOffset;
            XVideoSize = xVideoSize;
            YVideoSize = yVideoSize;
            XMinTotalSize = xMinTotalSize;
            YMinTotalSize = yMinTotalSize;

            hasVideoContent = true;
        }
        /// <summary>
        /// Works out the cache file name from the text after the last '/' in LogoURL, e.g.
        /// ".../logos/abc.png" gives "abc.png". It tries the cached file first, and only when that
        /// yields no image does it download from LogoURL after replacing cdnIdentifier with
        /// cdnBaseURL. Errors are logged and never thrown, so Logo may still be null afterwards.
        /// </summary>
        public void MakeLogo(string cdnIdentifier, string cdnBaseURL, string mtvUserPath)
        {
            if (string.IsNullOrEmpty(LogoURL))
            {
                return;
            }
            // A trailing '/' would give an empty file name, so the method stops here.
            if (LogoURL.EndsWith("/"))
            {
                Logger.Instance().WriteLog(LogLevels.logINFO, @"Logo not made, image URL incorrect (should not end with /):" + LogoURL);
                  return;
            }
            // check local disk...
            string filename = LogoURL.Substring(1 + LogoURL.LastIndexOf("/"));

            string logoCacheFolder = Path.Combine(mtvUserPath, "LogoCache");
            // A failure to create the cache folder is only logged; the later file operations then
            // fail inside their own try/catch.
            try
            {
                if (!Directory.Exists(logoCacheFolder))
                {
                    Directory.CreateDirectory(logoCacheFolder);
                }
            }
            catch (Exception ex)
            {
                Logger.Instance().WriteLog(LogLevels.logINFO, ex.Message);
            }
            // directory now exists; locate image on disk or download!
            string logoFilePath = Path.Combine(logoCacheFolder, filename);
            if (File.Exists(logoFilePath))
            {
                // load it!!
                Logger.Instance().WriteLog(LogLevels.logINFO, @"Trying to load logo from disk " + logoFilePath);
                Logo = ImageUtils.GetImageFromFile(logoFilePath, true);
            }
            // Also reached when a cached file exists but does not load as an image; that file is
            // deleted and fetched again.
            if (Logo == null)
            {
                string imageURL = LogoURL.Replace(cdnIdentifier, cdnBaseURL);
                // download it
                try
                {
                    if (File.Exists(logoFilePath))
                    {
                        File.Delete(logoFilePath);
                    }

                    using (WebClient webClient = new WebClient())
                    {
                        Logger.Instance().WriteLog(LogLevels.logINFO, @"Trying to download logo from " + imageURL);
                        webClient.DownloadFile(imageURL, logoFilePath);
                    }

                    Logger.Instance().WriteLog(LogLevels.logINFO, @"Trying to load logo from disk " + logoFilePath);
                    Logo = ImageUtils.GetImageFromFile(logoFilePath, true);
                }
                catch (Exception ex)
                {
                    Logger.Instance().WriteLog(LogLevels.logINFO,ex.Message);
                }
            }
            // check we have image
            if (Logo == null)
            {
                Logger.Instance().WriteLog(LogLevels.logINFO, @"Still no logo.");
            }
        }

        #region Private data 

        private bool isFavorite;

        /// <summary>
        /// Set when playback starts and cleared on stop; while it is null, a stop reports zero
        /// seconds.
        /// </summary>
        private DateTime? timeStart = null;
        #endregion 
        #region Properties
        public bool IsFavorite
        {
            get
            {
                return isFavorite;
            }
            set
            {
                if (isFavorite != value)
                {
                    isFavorite = value;
                    this.Notify("IsFavorite");
                }
            }
        }
        /// <summary>
        /// Stored in the base Headline, and the setter also copies it to PlayerDisplayName so that
        /// the list and the player show the same text.
        /// </summary>
        public string Name
        {
            get
            {
                return Headline;
            }
            private set
            {
                PlayerDisplayName = Headline = value;
            }
        }
        /// <summary>
        /// Backed by the base PrimaryPicture, and raises its own "Logo" notification so that
        /// bindings to Logo refresh.
        /// </summary>
        public ImageSource Logo
        {
            get
            {
                return PrimaryPicture;
            }
            set
            {
                PrimaryPicture = value;
                this.Notify("Logo");
            }
        }
        public string CountryCode
        {
            get;
            private set;
        }
        public double Rating
        {
            get;
            private set;
        }
        public string URL
        {
            get;
            private set;
        }
        /// <summary>
        /// Backed by the base Lyrics field.
        /// </summary>
        public string Description
        {
            get
            {
                return Lyrics;
            }
            private set
            {
                Lyrics = value;
            }
        }

        public string LogoURL
        {
            get;
            private set;
        }
        public eChannelSource ChannelSource
        {
            get;
            private set;
        }
        public bool NeedsScroll
        {
            get;
            private set;
        }
        public int XOffset
        {
            get;
            private set;
        }
        public int YOffset
        {
            get;
            private set;
        }
        public int XVideoSize
        {
            get;
            private set;
        }
        public int YVideoSize
        {
            get;
            private set;
        }
        public int XMinTotalSize
        {
            get;
            private set;
        }
        public int YMinTotalSize
        {
            get;
            private set;
        }
        /// <summary>
        /// Reports timing only on a real change, so setting true twice does not restart the timer.
        /// </summary>
        public override bool IsPlaying
        {
            get
            {
                return base.IsPlaying;
            }
            set
            {
                if (base.IsPlaying != value)
                {
                    base.IsPlaying = value;
                    SetPlayTime(value);
                }
            }
        }
        #endregion
        #region Private Methods

        // for user statistics -  MTV channel start/stop times
        private void SetPlayTime(bool bNewPlayState)
        {
            // Playing is reported right away with a duration of 0.
            if (bNewPlayState)
            {
                timeStart = System.DateTime.Now;
                IxroVex.UserDataEvents.MusicTelevisionStationOp(IxroVex.UserDataEvents.mtvStationOperations.play, URL, Name, 0);
            }
            else
            {
                if (!timeStart.HasValue)
                {
                    IxroVex.UserDataEvents.MusicTelevisionStationOp(IxroVex.UserDataEvents.mtvStationOperations.stop, URL, Name, 0);
                }
                else
                {
                    // The duration is rounded to whole seconds, e.g. 90.6 s becomes 91.
                    TimeSpan playTime = DateTime.Now - timeStart.Value;
                    IxroVex.UserDataEvents.MusicTelevisionStationOp(IxroVex.UserDataEvents.mtvStationOperations.stop, URL, Name, Convert.ToInt32(playTime.TotalSeconds));
                }
                timeStart = null;
            }
        }
        #endregion
    }

    /// <summary>
    /// Bindable model for the channel views. Its collections are created once and returned as the
    /// same live instances, so callers fill and clear them in place.
    /// </summary>
    public class MusicTelevisionDataModel : BindableObject
    {
        protected ObservableCollection<TelevisionChannel> allChannels;
        protected ObservableCollection<TelevisionGenericItem> favoriteChannels;
        protected ObservableCollection<TelevisionChannel> serverChannels;

        protected bool isNormalView = false;
        private bool isAllChannels;
        public MusicTelevisionDataModel()
        {
            allChannels = new ObservableCollection<TelevisionChannel>();
            favoriteChannels = new ObservableCollection<TelevisionGenericItem>();
            // The favorites list always starts with one header at index 0, and code that walks it
            // must skip or handle that entry.
            favoriteChannels.Add(new TelevisionHeader());
            serverChannels = new ObservableCollection<TelevisionChannel>();
        }
        public ObservableCollection<TelevisionChannel> AllChannels
        {
            get
            {
                return allChannels;
            }
        }
        public ObservableCollection<TelevisionGenericItem> FavoriteChannels
        {
            get
            {
                return favoriteChannels;
            }
        }
        public ObservableCollection<TelevisionChannel> ServerChannels
        {
            get
            {
                return serverChannels;
            }
        }
        
        /// <summary>
        /// Raises "IsAllChannels" only when the value changes.
        /// </summary>
        public bool IsAllChannels
        {
            get
            {
                return isAllChannels;
            }
            set
            {
                if (isAllChannels != value)
                {
                    isAllChannels = value;
                    this.Notify("IsAllChannels");
                }
            }
        }
    }   
}
