/*
 * Models one radio station as a list item for data binding, built from a station-list record, a
 * manually added station or a synchronized station, and keeps the text, times and images a view
 * shows for it. Most setters store a value only when it changes, then rebuild derived display
 * state through UpdateItemDisplayData (Headline, Artist, Title, PlayerDisplayName) and
 * UpdateDisplayItemDataArrows (the arrow flags) and raise Notify for each dependent property.
 * ServerStatus, IsListening, IsDownloading and TrackCount are the shared state: they decide which
 * cover path, which artist and title and which time (track time or idle age) the getters return.
 * Album cover and logo images load lazily through a cached loader whose callback stores the bitmap
 * and raises a notification. Two items are equal when both station id and stream id match.
 */
using System;
using ManagedInterfaces;
using Guid = System.Guid;
using AutoRip;
using System.IO;
using System.Windows.Media;
using log4net;

namespace IxroVex.AutoRipContext
{
    public class RTListServerItem : RTListItem, IRTListServerItem, IEquatable<RTListServerItem>
    {
        public static readonly int MANUAL_MASK_STATION_ID = 2000000000;

        public static Boolean IsDebugShowRipCutSDK { get; set; }

        /// <summary>
        /// The -1 defaults stay in place when the parameterless constructor is used, because only
        /// the other constructors assign these ids and ratings.
        /// </summary>
        protected int stationId    = -1;
        protected int streamId     = -1;
        protected string name;
        protected int ranking      = -1;
        protected int cutQuality   = -1;
        protected string streamUrl; 
        protected string country;
        protected eStreamType streamType = eStreamType.ICY_MP3;
        protected bool meta_tag;
        protected string logoName;
        protected TimeSpan trackTime = new TimeSpan();
        /// <summary>
        /// Idle age in seconds; PlayIdleAge turns it into a TimeSpan, and TrackTime returns that
        /// value instead of trackTime while DisplayIdleTimeInsteadOfRealTime holds.
        /// </summary>
        protected int age;
        /// <summary>
        /// remote_* holds the idle artist and title that come with the station data or SetIdleData;
        /// local_* holds the values of the track currently streaming, set through ArtistName and
        /// TitleName.
        /// </summary>
        protected string remote_artist;
        protected string remote_title;
        protected string local_artist;
        protected string local_title;
        protected string trackName;
        protected eTracknameFlag tracknameFlag = eTracknameFlag.TYPE_UNKNOWN;

        protected eColorLicense colorLicense = eColorLicense.UNKNOWN;
        
        protected bool isListening;
        protected bool isFavorite;
        protected bool isDownloading;
        protected bool isRecordingJob;
        protected bool isWishHunting;
        protected bool isContinous;

        protected eServerStatus serverStatus;

        protected string idle_cover_path; // "Cover" or "CoverPath"
        protected string running_cover_path;
        protected RecordingStateType recordingState;
        
        protected bool hasHistory = false;

        protected int color = 0;

        protected int trackCount = 0;

        /// <summary>
        /// Kept only so the TrackTimeSeconds setter can skip repeated values; no getter reads it.
        /// </summary>
        protected int trackTimeSeconds;
        
        /// <summary>
        /// Set once the first logo load starts, so StationLogo starts at most one load per item
        /// even if that load never delivers a bitmap.
        /// </summary>
        private bool isLogoLoadingStarted = false;

        public RTListServerItem()
        {
            this.country = "de";
        }

        /// <summary>
        /// Bitrate arrives in kbit/s and is stored in bit/s, e.g. 128 becomes 128000;
        /// getBitrateKbps divides it back. Both Update calls run last because they read fields
        /// assigned above, such as the name and the idle artist and title.
        /// </summary>
        public RTListServerItem(jData.Station dataStation)
        {
            this.name = dataStation.Name;

            this.stationId = dataStation.StationId;
            this.streamId = dataStation.StreamId;
            this.bitrate_bps = dataStation.Bitrate * 1000; // kbit/s
            this.streamUrl = dataStation.StreamUrl;
            this.country = dataStation.Country.ToLower();
            this.streamType = (eStreamType)dataStation.StreamType;
            this.cutQuality = dataStation.CutQuality;
            this.ranking = dataStation.Ranking;

            this.logoName = dataStation.Logo;
            this.remote_artist = dataStation.Artist;
            this.remote_title = dataStation.Title;
            this.age = dataStation.Age;
            this.meta_tag = Convert.ToBoolean(dataStation.Tags);
            this.idle_cover_path = dataStation.Cover;
            this.color = dataStation.Color;
            this.WebSite = dataStation.WebSite;

            UpdateDisplayItemDataArrows();
            UpdateItemDisplayData();
        }

        /// <summary>
        /// Unlike the parameterless constructor, country is not defaulted here, so it stays null
        /// when the country code is null or empty. Ranking and cut quality are fixed at 0 instead
        /// of the -1 defaults.
        /// </summary>
        public RTListServerItem(IManualAddedStation mn)
        {
            this.stationId = mn.StationId;
            this.streamId = mn.StreamId;
            this.name = mn.Name;
            this.bitrate_bps = mn.Bitrate * 1000;
            if (!String.IsNullOrEmpty(mn.CountryCode))
            {
                this.country = mn.CountryCode.ToLower();
            }
            this.streamType = mn.StreamType;
            this.streamUrl = mn.MirrorUrl;
            this.meta_tag = true; // manual added stations ever meta
            this.ranking = 0;
            this.cutQuality = 0;
            UpdateDisplayItemDataArrows();
            UpdateItemDisplayData();
        }

        /// <summary>
        /// The synchronized station's UberId becomes this item's station id and its StationId
        /// becomes the stream id, which is the pair Equals compares. A bitrate string that does not
        /// parse leaves 0, so the multiplication gives 0; the same holds for the stream type, which
        /// is then cast from 0.
        /// </summary>
        public RTListServerItem(SynchronizedStation synStation) {
            this.stationId = synStation.UberId;
            this.streamId = synStation.StationId;
            this.name = synStation.Name;
            Int32.TryParse(synStation.Bitrate, out this.bitrate_bps);
            this.bitrate_bps *= 1000;
            if (!String.IsNullOrEmpty(synStation.Country)) {
                this.country = synStation.Country.ToLower();
            }
            this.streamUrl = synStation.Url;
            int i = 0;
            Int32.TryParse(synStation.StreamType, out i);
            this.streamType = (eStreamType)i;            
            this.meta_tag = true; // manual added stations ever meta
            this.ranking = 0;
            this.cutQuality = 0;
            UpdateDisplayItemDataArrows();
            UpdateItemDisplayData();
        }

        public string LogoFileName { get { return this.logoName; } }

        public int TrackTimeSeconds
        {
            set { // never use this value after starrtup! irrelevant for incoming changes
                if (this.trackTimeSeconds != value)
                {
                    this.trackTimeSeconds = value;

                    // The new TimeSpan is applied through the dispatcher helper rather than
                    // inline, so TrackTime and its notification follow later. The seconds are read
                    // inside the lambda, so a later value set before it runs is the one used.
                    BelsaTra.Utils.UIDispatcher.BeginInvoke(() =>
                    {
                        this.TrackTime = new TimeSpan(0, 0, this.trackTimeSeconds);
                    });
                }
                
            }
        }

        public int TrackCount
        {
            get { return trackCount; }
            set
            {
                if (value != this.trackCount)
                {
                    this.trackCount = value;
                    // Raises TrackTime rather than TrackCount because TrackTime's getter depends
                    // on the count through DisplayIdleTimeInsteadOfRealTime: going from 1 to 2
                    // tracks switches the shown time from idle age to the real track time.
                    this.Notify("TrackTime");
                }
            }
        }

        #region PrimaryPicture
        public override Boolean AllowFacebookActions { get { return true; } }

        public override ImageSource PrimaryPicture { 
            get { return this.AlbumCover;  }
        }

        /// <summary>
        /// The getter starts a load only when a cover path exists and no picture is held yet, so
        /// setting AlbumCover to null is how other members force a reload from the current Cover
        /// path on the next read. The loader gets a file in the image cache folder named after the
        /// last segment of Cover, plus Cover itself as the source, and CoverLoaded stores the
        /// bitmap it delivers.
        /// </summary>
        public ImageSource AlbumCover {
            get {
                if (!String.IsNullOrEmpty(this.Cover) && (base.PrimaryPicture == null))
                {
                    String pathToImage = String.Empty;
                    try
                    {
                        // Path.GetFileName or Path.Combine can throw on a malformed path; the
                        // exception is swallowed and the load below still runs with the empty
                        // path.
                        pathToImage = Path.Combine(IxroVex.Utils.CachedImage.CacheFolder, Path.GetFileName(this.Cover));
                    }
                    catch(Exception) {}
                    base.PrimaryPicture = IxroVex.Utils.CachedImageLoader.TryLoad(pathToImage, this.Cover, CoverLoaded);
                }
                return base.PrimaryPicture;
            }
            private set {
                if (value != base.PrimaryPicture) {
                    base.PrimaryPicture = value;
                    this.Notify("AlbumCover");
                }
            }
        }

        public void UpdateAlbumCoverRunningState(String corverPath)
        {
            // With no path, no known track name and an idle server, the running cover is left as
            // it is. Any other case stores the path, even an empty one, and clears the picture.
            if (String.IsNullOrEmpty(corverPath) && 
                (eTracknameFlag.TYPE_UNKNOWN == this.TracknameFlag) && 
                (eServerStatus.SERVER_IDLE == this.ServerStatus))
            {
                return;
            }

            this.running_cover_path = corverPath;
            this.AlbumCover = null;
            // Raised explicitly because the AlbumCover setter notifies only when the picture
            // actually changes, and it may already be null.
            this.Notify("AlbumCover");
        }

        private void CoverLoaded(System.Windows.Media.Imaging.BitmapImage bitmapImage)
        {
            this.AlbumCover = bitmapImage;
        }

#endregion
        
        /// <summary>
        /// Chooses the cover path by server state: the idle path from station data or SetIdleData
        /// while idle, and the running path set per track in every other state.
        /// </summary>
        public String Cover { 
            get {
                if (this.ServerStatus == eServerStatus.SERVER_IDLE)
                {
                    return this.idle_cover_path;
                }
                else
                {
                    return this.running_cover_path;
                }
            }
        }

        public System.Windows.Media.ImageSource StationLogo {
            get { 
                if ((isLogoLoadingStarted == false) && (!String.IsNullOrEmpty(this.LogoFileName)))
                {
                    this.isLogoLoadingStarted = true;

                    String pathToImage = String.Empty;
                    try
                    {
                        pathToImage = Path.Combine(IxroVex.Utils.CachedImage.CacheFolder, this.LogoFileName);
                    }
                    catch (Exception) { }
                    
                    // The logo file name is inserted into the query builder's URL template, so the
                    // loader can fetch it remotely if the cached file path does not yield an
                    // image.
                    String url = String.Format(QueryBuilder.STATION_LOGO_URL, this.LogoFileName);
                    base.BitmapLogo = IxroVex.Utils.CachedImageLoader.TryLoad(pathToImage, url, LogoLoaded);
                }
                return base.BitmapLogo; 
            }
        }

        private void LogoLoaded(System.Windows.Media.Imaging.BitmapImage bitmapImage)
        {
            base.BitmapLogo = bitmapImage;

            // The getter runs before the asynchronous load finishes, so this notification makes
            // bindings read StationLogo again once the bitmap arrives.
            this.Notify("StationLogo");
        }

        /// <summary>
        /// True while only listening, not downloading, and at most one track has been reported,
        /// e.g. TrackCount 0 or 1. In that case TrackTime shows the idle age.
        /// </summary>
        private Boolean DisplayIdleTimeInsteadOfRealTime()
        {
            // Sonderregel: da TrackTime aus XML nicht 100% stimmt bei AzerCut, hier "IdleAge" anzeigen
            return (this.IsListening && 
                    !this.IsDownloading &&
               (this.TrackCount <= 1));
        }

        public override bool IsNavigable { get { return false; } }

        public override string Name {
            get { return name; }
            // Unlike DisplayName, this setter raises no notification and does not refresh
            // Headline.
            set {
                if (name != value) {
                    name = value;
                }
            }
        }

        public override bool IsDownloading {
            get { return isDownloading; }
            set {
                if (isDownloading != value) {
                    // Besides the flag itself, TrackTime must be re-read because the idle-age rule
                    // depends on downloading, the arrows depend on it, and the display data is
                    // rebuilt before TrackName is raised.
                    this.isDownloading = value;
                    this.Notify("IsDownloading");

                    this.Notify("TrackTime");
                    UpdateDisplayItemDataArrows();

                    UpdateItemDisplayData();

                    this.Notify("TrackName");
                }
            }
        }

        public override bool IsWishHunting {
            get { return isWishHunting; }
            set {
                if (value != isWishHunting)
                {
                    isWishHunting = value;
                    // The icon index combines favorite and wish-hunting state, so it is re-raised
                    // here and in IsFavorite.
                    this.Notify("IconIndexStationType");
                    this.Notify("TrackName"); 
                }
            }
        }

        public string DisplayName
        {
            get 
            {
                // In debug mode the stream id and a short stream-type code are put in front of the
                // name, e.g. stream 42, ICY_MP3 with tags and name "Radio" give "42 SC Radio".
                if (IsDebugShowRipCutSDK)
                {
                    return this.GetDebugStreamTypeEx(false) + " " + this.Name;
                }
                else
                {
                    return this.Name;
                }
            }
            set {
                this.Name = value;
                this.Notify("DisplayName");
                // Headline is copied from the getter, so it carries the debug prefix whenever that
                // mode is on.
                this.Headline = this.DisplayName;
            }
        }
        
        public int Id { get { return stationId; } }

        public int StreamId { get { return streamId; } }

        public int getBitrateKbps() { return bitrate_bps / 1000; }
        
        public Boolean Tags { get { return this.meta_tag; } }

        public String StreamUrl { get { return this.streamUrl; } }

        public eStreamType StreamType { get { return this.streamType; } }
        
        public String Country { get { return this.country; } }

        public eServerStatus ServerStatus { 
            get { return serverStatus;      }
            set {
                if (value != this.serverStatus)
                {
                    this.serverStatus = value;

                    // Going idle clears the picture so the next read loads the idle cover path;
                    // losing the connection resets the track count to 0, which also raises
                    // TrackTime through the TrackCount setter.
                    switch (this.serverStatus)
                    {
                        case eServerStatus.SERVER_IDLE: AlbumCover = null;
                            break;
                        case eServerStatus.SERVER_CONNECTION_LOST: TrackCount = 0;
                            break;
                        default:
                            break;
                    }
                    // Runs after the new status is stored, because the switch in
                    // UpdateItemDisplayData picks the artist and title source from it.
                    UpdateItemDisplayData();
                    this.Notify("ServerStatus");
                    this.Notify("TrackName");
                    this.Notify("AlbumCover");
                }
            }
        }

        public eColorLicense ColorLicense {
            get {
                return this.colorLicense; 
            }
            set {
                if (value != this.colorLicense)
                {
                    this.colorLicense = value;
                    this.Notify("ColorLicense");
                }
            }
        }

        public string PlayIdleText {
            get { 
                // Returns "Artist - Title" only when both idle values are present; if either is
                // null or empty the result is null, not a partial string.
                if (!string.IsNullOrEmpty(this.remote_artist) && !string.IsNullOrEmpty(this.remote_title))
                {
                    return this.remote_artist + " - " + this.remote_title;
                }
                return null;
                
            }
        }

        public int Age { 
            get { return age; }
            set {
                // TrackTime is raised only while the idle-age rule is active, because only then
                // does the shown time depend on the age.
                if (age != value) {
                    age = value;
                    this.Notify("PlayIdleAge");
                    if(this.DisplayIdleTimeInsteadOfRealTime())
                    {
                        this.Notify("TrackTime");
                    }
                } 
            }
        }

        /// <summary>
        /// Converts the age in seconds, e.g. 125 gives 00:02:05.
        /// </summary>
        public TimeSpan PlayIdleAge { get { return new TimeSpan(0, 0, age); } }
        
        public string  ArtistName       { 
            get { return local_artist; }
            set { 
                if (local_artist != value) {
                    local_artist = value;
                    // Rebuilds Artist, Title and PlayerDisplayName, whose source depends on the
                    // current ServerStatus and the track-name flag.
                    UpdateItemDisplayData(); // needs ServerStatus
                    this.Notify("ArtistName");
                }
            }
        }
        public string TitleName {
            get { return local_title; }
            set { 
                if (local_title != value) {
                    local_title = value;
                    UpdateItemDisplayData();// needs ServerStatus
                    this.Notify("TitleName");
                }
            }
        }

        public eTracknameFlag TracknameFlag {
            get { return tracknameFlag; }
            set 
            {
                if (value != tracknameFlag) 
                {
                    tracknameFlag = value;
                    this.Notify("TracknameFlag");
                }
            }
        }

        public TimeSpan TrackTime {
            get { 
                // Sonderregel: da TrackTime aus XML nicht 100% stimmt bei AzerCut, hier "IdleAge" anzeigen
                if(this.DisplayIdleTimeInsteadOfRealTime())
                {
                    return PlayIdleAge;
                }
                return trackTime; 
            }
            set {
                if (trackTime != value) {
                    trackTime = value;
                    this.Notify("TrackTime"); 
                }
            }
        }

        public Boolean IsActive { get { return (this.IsListening || this.IsDownloading); } }

        public Boolean IsListening {
            get { return isListening; }
            set {
                if (isListening != value) {
                    isListening = value;
                    // The listening flag is mirrored into IsPlaying on the base item, then the
                    // arrows, display data, TrackName and TrackTime are refreshed, since the
                    // idle-age rule depends on listening.
                    this.IsPlaying = value;

                    UpdateDisplayItemDataArrows();

                    UpdateItemDisplayData(); // for live streams (when userInfo gets relevant)
                    this.Notify("TrackName"); // to update Play/Idle/Pause indicator
                    this.Notify("TrackTime");
                }
            }
        }

        public Boolean IsFavorite {
            get { return isFavorite; }
            set {
                if (isFavorite != value) {
                    isFavorite = value;
                    this.Notify("IsFavorite");
                    this.Notify("IconIndexStationType");
                }
            }
        }

        public Boolean IsBan { get { return false; }  }

        public Boolean IsRecordingTimer
        {
            get { return isRecordingJob; }
            set { 
                if(value != isRecordingJob)
                {
                    isRecordingJob = value;
                    this.Notify("TrackName");
                }
            }
        }

        public string TrackName { get; set; } // for ext.player needs this further!

        public Boolean IsContinous
        {
            get { return isContinous; }
            set
            {
                if (value != isContinous)
                {
                    this.isContinous = value;
                    this.Notify("TrackName");
                }
            }
        }


        #region CutInfo
        
        public int CutInfo {
            get { return cutQuality; }
            set {
                if (cutQuality != value) {
                    cutQuality = value;
                    this.Notify("CutInfo");
                }
            }
        }
        #endregion CutInfo


        public int IconIndexStationType
        {
            get
            {
                // Mapping: a favorite gives 2, or 4 while wish-hunting; otherwise a banned station
                // gives 3 or 5, and a normal one 0 or 1.
                if (this.IsFavorite)
                {
                    if (!this.IsWishHunting)
                    {
                        return 2; // StationType_IconIndex.FAVORITE; 
                    }
                    return 4; // StationType_IconIndex.FAVORITE_WISHHUNTING; 
                }
                else
                {
                    if (this.IsBan)
                    {
                        if (!IsWishHunting)
                        {
                            return 3; // StationType_IconIndex.NEGATIVE; 
                        }
                        return 5; // StationType_IconIndex.NEGATIVE_WISHHUNTING; 
                    }
                    else
                    {
                        if (!IsWishHunting)
                        {
                            return 0; // StationType_IconIndex.NORMAL; 
                        }
                        return 1; // StationType_IconIndex.WISHHUNTING; 
                    }
                }
            }
        }
        
        public RecordingStateType RecordingState { get { return this.recordingState; } 
            set {
                if (this.recordingState != value)
                {
                    this.recordingState = value;
                    this.Notify("RecordingState");
                    this.UpdateDisplayItemDataArrows();
                }
            } 
        }

        public Boolean HasSongHistory {
            get { return this.hasHistory; }
            set { 
                if (value != this.hasHistory)
                {
                    this.hasHistory = value;
                    this.Notify("HasSongHistory");
                } 
            } 
        }

        public int CutQualityPercentage { get { return this.cutQuality; } }
        
        public string DisplayedStreamType { get {
                // Both manual HTTP types share the label of their ICY or ASF counterpart; any
                // other stream type yields null.
                switch (this.StreamType)
                {
                    case eStreamType.ICY_MP3 : return "MP3";
                    case eStreamType.ICY_AAC: return "AAC";
                    case eStreamType.ASF_WMA: return "WMA";
                    case eStreamType.MANUAL_HTTP_MP3: return "MP3";
                    case eStreamType.MANUAL_HTTP_WMA: return "WMA";
                    default: return null;
                }
            }
        }

        public int Color
        {
            get { return this.color; }
            set { color = value; }
        }

        public String WebSite { get; set; }
        

        private String GetDebugStreamTypeEx(Boolean bVerbose)
        {
            return this.StreamId.ToString() + " " + this.GetDebugStreamType(bVerbose);
        }

        private String GetDebugStreamType(Boolean bVerbose)
        {
            // The two-letter code reflects the meta tag flag: "SC" when tags are set, "SF" when
            // not.
            String tags = this.Tags ? "SC" : "SF";

            if(bVerbose)
            {
                switch(this.StreamType)
                {
                    case eStreamType.ICY_MP3 : return "ICY_MP3 (" +tags+ ")";
                    case eStreamType.ICY_AAC: return "ICY_AAC (" + tags + ")";
                    case eStreamType.ASF_WMA: return "ASF_WMA (WF)";
                    case eStreamType.MANUAL_HTTP_WMA: return "ASF_MP3 (WF)";
                    case eStreamType.MANUAL_HTTP_MP3: return "MP3 (" + tags + ")";
                    default: return "unknown stream type";
                }
            }
            else
            {
                // Short form used by DisplayName: tag-dependent code for the MP3 and AAC types,
                // "WF" for the WMA types and "??" for anything else.
                switch (this.StreamType)
                {
                    case eStreamType.ICY_MP3: 
                    case eStreamType.ICY_AAC:
                    case eStreamType.MANUAL_HTTP_MP3: return tags;
                    case eStreamType.ASF_WMA:
                    case eStreamType.MANUAL_HTTP_WMA: return "WF";
                    default: return "??";
                }
            }
        }

        /// <summary>
        /// Writes the fields directly rather than through the Age and AlbumCover paths, so the
        /// notifications that those setters would raise are sent explicitly at the end. Clearing
        /// the picture makes the next AlbumCover read load the new idle cover when the server is
        /// idle.
        /// </summary>
        public void SetIdleData(string artistName, string trackName, int age, string cover) {
            this.idle_cover_path = cover;
            this.AlbumCover = null;
            this.remote_artist = artistName;
            this.remote_title = trackName;
            this.age = age;
            UpdateItemDisplayData(); // needs ServerStatus and Idle Data
            this.Notify("PlayIdleText");
            this.Notify("PlayIdleAge");
            this.Notify("AlbumCover");
        }

        private void UpdateItemDisplayData()
        {
            this.Headline = this.DisplayName;
           
            switch (this.ServerStatus)
            {
                // With a live data feed the current track's artist and title are shown, unless the
                // track name is still unknown and idle data has both artist and title, in which
                // case the idle data is shown instead.
                case eServerStatus.SERVER_DATAFEED: 
                    Artist = ArtistName;
                    Title = TitleName;
                    // Hier für Sender, für die wir Streaming- aber auch Idle-Daten besitzen (via AzerCut
                    // oder StationList.xml), zwischen Streaming- und Idle-Daten umschalten
                    if (eTracknameFlag.TYPE_UNKNOWN == TracknameFlag && !String.IsNullOrEmpty(remote_artist) && !String.IsNullOrEmpty(remote_title))
                    {
                        Artist = this.remote_artist;
                        Title = this.remote_title;
                    }
                    break;
                    
                case eServerStatus.SERVER_IDLE: 
                    Artist = remote_artist; 
                    Title = remote_title; 
                    break;

                // In these failure states Artist and Title are blanked; a status not listed in
                // this switch leaves the previous values in place.
                case eServerStatus.SERVER_CONNECTION_LOST:
                case eServerStatus.SERVER_DOWN:
                case eServerStatus.SERVER_DATALOST:
                    this.Artist = String.Empty;
                    this.Title = String.Empty;
                    break;
            }

            // Built from the values just chosen, e.g. "Radio: Artist - Title", or "Radio:  - "
            // when both were blanked.
            PlayerDisplayName = DisplayName + ": " + Artist + " - " + Title;
        }

        private void UpdateDisplayItemDataArrows() 
		{
            // Green means downloading while storing, yellow means downloading while not storing;
            // neither arrow shows when not downloading.
            IsGreenArrowVisible = this.IsDownloading && (RecordingStateType.STORING == RecordingState);
            IsYellowArrowVisible = this.IsDownloading && (RecordingStateType.NOT_ACTIVE == RecordingState);
        }

        public void SetColorLicense(int color, Boolean bUserInRestrictedCountry, string hostCountry)
        {
            // The license is changed only for a user in a restricted country when the host country
            // matches the station's country, compared case-insensitively; in every other case the
            // current value is kept.
            if (bUserInRestrictedCountry && (String.Compare(hostCountry, this.Country, true) == 0))
            {
                switch(color)
                {
                    case (int)eColorLicense.NOTALLOWED: this.ColorLicense = eColorLicense.NOTALLOWED; break;
                    case (int)eColorLicense.ALLOWED: this.ColorLicense = eColorLicense.ALLOWED; break;
                    case (int)eColorLicense.USER_COULD_NOT_REMOVE: this.ColorLicense = eColorLicense.USER_COULD_NOT_REMOVE; break;
                    // Integer codes that match none of the known license values map to UNKNOWN.
                    default: this.ColorLicense = eColorLicense.UNKNOWN; break;
                }
            }
        }

        public void UpdateArtistTitleAndTrackNameFlag(String art, String tlt, eTracknameFlag flg)
        {
            // Counted before anything else, so after the first reported track the count is 1 and
            // the idle-age rule still applies; from the second track on the real track time is
            // shown.
            this.TrackCount++;

            this.ArtistName = art;
            this.TitleName = tlt;
            this.TracknameFlag = flg;
            
            // A known track name means the track is being stored, which turns on the green arrow
            // while downloading; an unknown one sets NOT_ACTIVE and the yellow arrow.
            if (eTracknameFlag.TYPE_KNOWN == this.TracknameFlag)
            {
                this.RecordingState = RecordingStateType.STORING;
            }
            else {
                this.RecordingState = RecordingStateType.NOT_ACTIVE;
            }

            // The running cover belongs to the previous track, so it is dropped and the picture
            // cleared until UpdateAlbumCoverRunningState supplies a path for the new one.
            this.running_cover_path = null;  
            this.AlbumCover = null;

            this.Notify("TrackName"); // to update Play/Idle/Pause indicator

            // Runs last, after the artist, title and flag are set, because the data-feed branch
            // reads all three.
            UpdateItemDisplayData();
        }

        public override bool Equals(Object obj)
        {
            if (obj is RTListServerItem)
            {
                RTListServerItem other = (RTListServerItem)obj;

                return Equals(other);
            }

            return false;
        }

        public bool Equals(RTListServerItem other)
        {
            if (Object.ReferenceEquals(other, null))
                return false;

            if (Object.ReferenceEquals(this, other))
                return true;

            // Identity is the pair of station id and stream id; name, URL and all display state
            // are ignored.
            return Id == other.Id && StreamId == other.streamId;
        }

        public override int GetHashCode()
        {
            // Combines the same two ids Equals compares, e.g. Id 5 and StreamId 3 give 5 ^ 3 = 6,
            // so equal items always get equal hash codes.
            return Id ^ StreamId;
        }
    }
}
