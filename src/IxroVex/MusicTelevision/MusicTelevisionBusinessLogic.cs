/*
 * Keeps the music television channel lists (favorites, server channels and the combined list shown
 * to the user) and drives playback and testing of channels through the player helper. Favorites
 * persist to favList.xml in the user folder. They are loaded once in the constructor and rewritten
 * on every change to the favorites collection. Server lists arrive through ReplaceData, which
 * rebuilds the combined list on the dispatcher captured at construction. A channel test polls the
 * player every five seconds, then adds the result to the lists and to favorites and reports it
 * through OnTestFinished.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using System.Xml;
using System.Web;
using System.Threading;
using ManagedInterfaces;
using GlobalPlayer;
using IxroVex;
using BelsaTra.Utils;

namespace MusicTelevision
{
    //***********************************************************
    //** MusicTelevision Business Logic, CODE BEHIND
    //**
    //** This is the BL layer for the MusicTelevision component.
    //** As such, it maintains the Data Model and manages the
    //** dta source – a local XML file named in the constructor.
    //** But the key task of the BL layer is to manage
    //** interactions between the UI Layer and the media player
    //** to play and test Music Television channels.
    //**
    //***********************************************************
    public class MusicTelevisionBusinessLogic : BindableObject, ICustomLivePlayer
    {
        const string m_strFavsFileShort = "favList.xml";
        IMusicTelevisionConfig mtvConfig;
        Dispatcher mainDispatcher;
        MusicTelevisionDataModel dataModel = new MusicTelevisionDataModel();
        /// <summary>
        /// This is the upper bound on polling ticks for a channel test. The interval is 5 seconds
        /// and the check is strict, so a test that hasn't finished is cancelled on the seventh
        /// tick, about 35 seconds after it starts.
        /// </summary>
        static int _timerTimesMax = 6 ; //30 sec!
        /// <summary>
        /// This header entry sits at index 0 of FavoriteChannels. It is not a TelevisionChannel, so
        /// saving and rebuilding skip it. Its ChildrenCount mirrors the size of AllChannels.
        /// </summary>
        private TelevisionHeader m_pHeaderElement = new TelevisionHeader();
        string m_strFavsFile;
        /// <summary>
        /// Each collection-change handler has its own lock, so each handler is serialized
        /// independently of the other.
        /// </summary>
        object objLockFavChange = new object();
        object objLockAllChange = new object();
        IGlobalPlayerCLIHelper gpCLI;

        /// <summary>
        /// Subtracts one for the header entry. Example: a header plus 3 favorites, with 40 channels
        /// in AllChannels, formats the string with 3 and 40.
        /// </summary>
        public string statusLine { get { return string.Format(statusFormatString, DataModel.FavoriteChannels.Count - 1, DataModel.AllChannels.Count); } }
        public string statusFormatString
        {
            get; set;
        }

        //public constructor
        public MusicTelevisionBusinessLogic(IMusicTelevisionConfig mtvConfig, IGlobalPlayerCLIHelper gpCLI)
        {
            //Add the header (default) item
            dataModel.FavoriteChannels.Clear();
            dataModel.FavoriteChannels.Add(m_pHeaderElement);

            this.mtvConfig = mtvConfig;
            this.gpCLI = gpCLI;
            // ReplaceData later sends its list changes to this dispatcher, so they run on the
            // thread that built this object.
            mainDispatcher = Dispatcher.FromThread(Thread.CurrentThread);
            m_strFavsFile = System.IO.Path.Combine(mtvConfig.MusicTelevisionUserFolderPath, m_strFavsFileShort);

            //Load favs from the local xml. If the file does not exist, nothing will happen.
            LoadFavs();

            // The handlers are attached only after LoadFavs, so loading the saved favorites
            // doesn't immediately write the file back.
            dataModel.FavoriteChannels.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(FavoriteChannels_CollectionChanged);
            dataModel.AllChannels.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(AllChannels_CollectionChanged);
        }

        /// <summary>
        /// Every add, remove or insert in favorites rewrites the whole file. A remove-then-insert
        /// pair in ReplaceData therefore saves twice.
        /// </summary>
        void FavoriteChannels_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            lock (objLockFavChange)
            {
                SaveFavs();
                Notify("statusLine");
            }
        }

        void AllChannels_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            lock (objLockAllChange)
            {
                m_pHeaderElement.ChildrenCount = DataModel.AllChannels.Count;

                Notify("statusLine");
            }
        }

        public MusicTelevisionDataModel DataModel
        {
            get { return dataModel; }
        }
        public IMusicTelevisionConfig Config
        {
            get { return mtvConfig;  }
        }

        /// <summary>
        /// Returns false for anything that isn't a TelevisionChannel. Flash channels set the Flash
        /// flag. A crop rectangle built from the channel's offsets and video size is passed only
        /// when NeedsScroll is set; otherwise null is passed.
        /// </summary>
        bool ICustomLivePlayer.PlayItem(object item)
        {
            TelevisionChannel chan = item as TelevisionChannel;
            if (chan == null)
            {
                Logger.Instance().WriteLog(LogLevels.logINFO, "PlayChannel: NULL");
                return false;
            }

            Logger.Instance().WriteLog(LogLevels.logINFO, "PlayChannel: " + chan.Name);
            return gpCLI.PlayTV(chan.URL, chan.ChannelSource == eChannelSource.ecsFlash,
                                chan.Name, chan.NeedsScroll ? new Int32Rect(chan.XOffset, chan.YOffset, chan.XVideoSize, chan.YVideoSize) : (Nullable<Int32Rect>)null);
        }

        //This method may be called by the main app thread. We should invoke the manipulation of MtvDataModel from the dispatcher thread
        public void ReplaceData(List<TelevisionChannel> listChannels)
        {
            List<TelevisionChannel> listChannelsToAdd = null;
            //First convert from <List of TelevisionChannel>, which contains no logo source, to List<TelevisionChannel> which contains the logo source.
            if (listChannels != null)
            {
                // The copies, with logos prepared from the config base URLs and user folder, are
                // made on the calling thread. The dispatcher work then only touches the lists.
                listChannelsToAdd = new List<TelevisionChannel>(listChannels.Count);
                TelevisionChannel chanTmp;
                foreach (TelevisionChannel channel in listChannels)
                {
                    chanTmp = new TelevisionChannel(channel);
                    chanTmp.MakeLogo(mtvConfig.BaseURLIdentifier, mtvConfig.BaseURLonCDN, mtvConfig.MusicTelevisionUserFolderPath);
                    listChannelsToAdd.Add(chanTmp);
                }
            }

            //Now do the insertions on the dispatcher thread
            mainDispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                //Insert the server list into the ServerChannels list.
                int nTotalIndex;
                // A null or empty list leaves ServerChannels as it was. The rest still runs, so
                // AllChannels is rebuilt and FavBestChannels is called anyway.
                if (listChannelsToAdd != null && listChannelsToAdd.Count > 0)
                {
                    DataModel.ServerChannels.Clear();
                    foreach (TelevisionChannel ci in listChannelsToAdd)
                    {
                        // Contains and IndexOf depend on how TelevisionChannel defines equality. A
                        // matching favorite is swapped for the fresh server copy at the same
                        // index, so favorites keep their order and the entry gets the new data and
                        // logo, marked as favorite.
                        if (DataModel.FavoriteChannels.Contains(ci))
                        {
                            nTotalIndex = DataModel.FavoriteChannels.IndexOf(ci);
                            DataModel.FavoriteChannels.Remove(ci);
                            ci.IsFavorite = true;
                            DataModel.FavoriteChannels.Insert(nTotalIndex, ci);
                        }
                        DataModel.ServerChannels.Add(ci);
                    }
                }

                //Clear the AllChannels, add all from ServerChannels - ignore the channels which have been added to the favorites.
                dataModel.AllChannels.Clear();
                // Favorites are skipped here and appended afterwards, so each channel appears once
                // and the favorites sit at the end in favorites order.
                foreach (TelevisionChannel curChannel in dataModel.ServerChannels)
                {
                    if (!curChannel.IsFavorite)
                        dataModel.AllChannels.Add(curChannel);
                }

                //Now add all the favorites to the bottom of the list. (this way we preserve the favs index!)
                TelevisionChannel chanTmp;
                foreach (TelevisionGenericItem curChannel in dataModel.FavoriteChannels)
                {
                    chanTmp = curChannel as TelevisionChannel;
                    if (chanTmp != null)
                        dataModel.AllChannels.Add(chanTmp);
                }
                FavBestChannels();

            }));
        }

        
        /// <summary>
        /// Matching ignores case, so "WMV" and "wmv" both decode to ecsWmv. Anything else,
        /// including an empty string, gives ecsUnknown.
        /// </summary>
        eChannelSource DecodeChannelSourceTag(string str)
        {
            string strLower = str.ToLower();
            if (strLower.Equals("wmv"))
                return eChannelSource.ecsWmv;
            if (strLower.Equals("flash"))
                return eChannelSource.ecsFlash;
            return eChannelSource.ecsUnknown;
        }

        /// <summary>
        /// Reverses DecodeChannelSourceTag for the values SaveFavs writes. ecsUnknown becomes "",
        /// which reads back as ecsUnknown.
        /// </summary>
        string ChannelSourceToText(eChannelSource src)
        {
            switch (src)
            {
                case eChannelSource.ecsWmv:
                    return "wmv";
                case eChannelSource.ecsFlash:
                    return "flash";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Reads the channelList version attribute (0 if absent) and builds one TelevisionChannel
        /// per channel element. Returns null when the file is missing, has no channel elements, or
        /// any read fails. For example, a non-numeric XOffset makes Convert.ToInt32 throw, and the
        /// whole list is dropped, not just that channel.
        /// </summary>
        public List<TelevisionChannel> LoadChannels(string strPath, out int version)
        {
            version = 0;

            //Loads channels from a local xml file
            if (!System.IO.File.Exists(strPath))
                return null;

            try
            {
                XmlAttribute xAttr;
                XmlDocument xDoc = new XmlDocument();
                // With no resolver set, external resources referenced by the document are not
                // fetched.
                xDoc.XmlResolver = null;
                xDoc.Load(strPath);
                XmlNodeList xMainNode = xDoc.SelectNodes("//channelList");
                if (xMainNode.Count > 0)
                {
                    xAttr = xMainNode[0].Attributes["version"];
                    if (xAttr != null)
                        version = Convert.ToInt32(xAttr.Value);
                }

                XmlNodeList xList = xDoc.SelectNodes("//channel");
                if (xList.Count == 0)
                {
                    Logger.Instance().WriteLog(LogLevels.logERROR, "LoadChannels: There are no channel nodes in " + strPath);
                    return null;
                }

                List<TelevisionChannel> retList = new List<TelevisionChannel>();
                foreach (XmlNode xNode in xList)
                {
                    double rating = 0.0;

                    // A missing text attribute becomes "", a missing number becomes 0, and a
                    // missing NeedsScroll becomes false.
                    xAttr = xNode.Attributes["name"];
                    string strName = xAttr == null ? "" : xAttr.Value;
                    xAttr = xNode.Attributes["genre"];
                    string strGenre = xAttr == null ? "" : xAttr.Value;
                    xAttr = xNode.Attributes["channel_country"];
                    string strCountry = xAttr == null ? "" : xAttr.Value;
                    xAttr = xNode.Attributes["url"];
                    string strURL = xAttr == null ? "" : xAttr.Value;
                    // This decoding matches the UrlEncode in SaveFavs, so URLs containing query
                    // characters survive a save and reload.
                    strURL = HttpUtility.UrlDecode(strURL);
                    xAttr = xNode.Attributes["description"];
                    string strDescription = xAttr == null ? "" : xAttr.Value;
                    xAttr = xNode.Attributes["logoURL"];
                    string strLogoUrl = xAttr == null ? "" : xAttr.Value;
                    xAttr = xNode.Attributes["weight"];
                    rating = (xAttr == null ? 0 : GenUtils.ObjectToDouble(xAttr.Value));
                    xAttr = xNode.Attributes["source_type"];
                    string strSourceTag = xAttr == null ? "" : xAttr.Value;

                    xAttr = xNode.Attributes["NeedsScroll"];
                    // Any nonzero integer counts as true, so "1" and "2" both give true.
                    bool bScrollNeeded = (xAttr == null ? false : Convert.ToInt32(xAttr.Value) != 0);
                    xAttr = xNode.Attributes["XOffset"];
                    int nXOffset = xAttr == null ? 0 : Convert.ToInt32(xAttr.Value);
                    xAttr = xNode.Attributes["YOffset"];
                    int nYOffset = xAttr == null ? 0 : Convert.ToInt32(xAttr.Value);
                    xAttr = xNode.Attributes["XVideoSize"];
                    int nXVideoSize = xAttr == null ? 0 : Convert.ToInt32(xAttr.Value);
                    xAttr = xNode.Attributes["YVideoSize"];
                    int nYVideoSize = xAttr == null ? 0 : Convert.ToInt32(xAttr.Value);
                    xAttr = xNode.Attributes["XMinTotalSize"];
                    int nXMin = xAttr == null ? 0 : Convert.ToInt32(xAttr.Value);
                    xAttr = xNode.Attributes["YMinTotalSize"];
                    int nYMin = xAttr == null ? 0 : Convert.ToInt32(xAttr.Value);

                    retList.Add(new TelevisionChannel(strName, strGenre,
                                                strCountry, strURL, rating, strDescription, strLogoUrl, DecodeChannelSourceTag(strSourceTag),
                                                bScrollNeeded, nXOffset, nYOffset, nXVideoSize, nYVideoSize, nXMin, nYMin));

                }

                return retList;
            }
            catch (Exception e)
            {
                Logger.Instance().WriteLog(LogLevels.logERROR, "Error in LoadChannels: " + e.Message);
            }
            return null;
        }

        /// <summary>
        /// A null channel, or one already marked favorite, is ignored, so repeated calls add a
        /// channel only once. The add raises FavoriteChannels_CollectionChanged, which saves the
        /// file.
        /// </summary>
        public void AddFav(TelevisionChannel channel)
        {
            if (channel == null)
                return;
            if (channel.IsFavorite)
                return;
            channel.IsFavorite = true;
            DataModel.FavoriteChannels.Add(channel);

            //---
            UserDataEvents.MusicTelevisionStationOp(UserDataEvents.mtvStationOperations.fav, channel.URL, channel.Name);
            Notify("statusLine");
        }

        /// <summary>
        /// A channel that is not in ServerChannels is also removed from AllChannels. Server
        /// channels stay listed after being unfavorited.
        /// </summary>
        public void RemoveFav(TelevisionChannel channel)
        {
            if (channel == null)
                return;
            if (!channel.IsFavorite)
                return;
            channel.IsFavorite = false;
            DataModel.FavoriteChannels.Remove(channel);

            if (!DataModel.ServerChannels.Contains(channel))
            {
                DataModel.AllChannels.Remove(channel);
            }

            //--
            UserDataEvents.MusicTelevisionStationOp(UserDataEvents.mtvStationOperations.unfav, channel.URL, channel.Name);
            Notify("statusLine");
        }

        /// <summary>
        /// Each entry goes through RemoveFav, so nulls and non-favorites in the list are skipped
        /// one by one.
        /// </summary>
        public void RemoveFavs(List<TelevisionChannel> channels2Bremoved)
        {
            if (channels2Bremoved == null || channels2Bremoved.Count == 0)
                return;
            foreach (TelevisionChannel channel in channels2Bremoved)
            {
                RemoveFav(channel);
            }
        }




        #region Test Channel stuff

        /// <summary>
        /// Returns false, and starts no timer, when the player does not start the test. On success
        /// the channel data is kept in tvChanTest with an unknown source; the source is set later
        /// from the test result. Any running timer is replaced by a new 5-second one.
        /// </summary>
        public bool TestChannel(NewChannel newChannel)
        {
            Logger.Instance().WriteLog(LogLevels.logINFO, "TestChannel: " + newChannel.Url);

            // The tick count is reset before starting, so the timeout is measured from this test.
            _timesCalled = 0;
            bool bSuccessCallingCLI = gpCLI.TestTV(newChannel.Url);

            if (!bSuccessCallingCLI)
            {
                Logger.Instance().WriteLog(LogLevels.logINFO, "TestChannel: test was NOT started.");
                return false;
            }
            else
            {
                Logger.Instance().WriteLog(LogLevels.logINFO, "TestChannel: test was started.");
                //Save off member variable
                tvChanTest = new TelevisionChannel(newChannel.Name, newChannel.Genre, newChannel.CountryCode,
                                       newChannel.Url, 0.0, "", "", eChannelSource.ecsUnknown, false, 0, 0, 0, 0, 0, 0);

                if (timer != null)
                    StopTimer();

                timer = new System.Windows.Threading.DispatcherTimer();
                timer.Interval = TimeSpan.FromSeconds(5);
                timer.Tick += new System.EventHandler(timer_Tick);
                timer.Start();
            }
            return true;

        }

        TelevisionChannel tvChanTest = null;
        System.Windows.Threading.DispatcherTimer timer = null;
        int _timesCalled = 0;
        /// <summary>
        /// These accessors combine or remove handlers on testFinishedHandlers in a compare-and-swap
        /// loop. Each pass builds a new delegate from the value it read and tries again if another
        /// thread changed the field in between.
        /// </summary>
        event EventHandler OnTestFinishedEvent
        {
            add
            {
                EventHandler handler = testFinishedHandlers;
                EventHandler assumedValue;
                do
                {
                    assumedValue = handler;
                    EventHandler newValue = (EventHandler)Delegate.Combine(assumedValue, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref testFinishedHandlers, newValue, assumedValue);
                } while (!object.ReferenceEquals(handler, assumedValue));
            }
            remove
            {
                EventHandler handler = testFinishedHandlers;
                EventHandler assumedValue;
                do
                {
                    assumedValue = handler;
                    EventHandler newValue = (EventHandler)Delegate.Remove(assumedValue, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref testFinishedHandlers, newValue, assumedValue);
                } while (!object.ReferenceEquals(handler, assumedValue));
            }
        }
        private EventHandler testFinishedHandlers;

        /// <summary>
        /// The first subscriber is stored directly as a new delegate wrapping its Invoke. Later
        /// subscribers go through OnTestFinishedEvent while a lock is held on the current delegate
        /// object. Removing while nothing is subscribed does nothing.
        /// </summary>
        public event EventHandler OnTestFinished
        {
            add
            {
                if (testFinishedHandlers != null)
                {
                    lock (testFinishedHandlers)
                    {
                        OnTestFinishedEvent += value;
                    }
                }
                else
                {
                    testFinishedHandlers = new EventHandler(value.Invoke);
                }
            }
            remove
            {
                if (testFinishedHandlers != null)
                {
                    lock (testFinishedHandlers)
                    {
                        OnTestFinishedEvent -= value;
                    }
                }
            }
        }
        
        /// <summary>
        /// Runs on the dispatcher every five seconds. If the test is done, the timer stops and the
        /// added channel is reported. Otherwise, once the count passes _timerTimesMax, the test is
        /// cancelled and reported with a null channel.
        /// </summary>
        void timer_Tick(object sender, EventArgs e)
        {
            Logger.Instance().WriteLog(LogLevels.logINFO, "timer_Tick");
            _timesCalled++;
            bool bTVinWMV;
            if (gpCLI.IsTestDone(out bTVinWMV))
            {
                //stop timer
                StopTimer();
                //inform ui layer that the test is finished
                SendTestFinishedEvent(AddTestChannel(bTVinWMV));
                return;
            }

            if (_timesCalled > _timerTimesMax)
            {
                CancelChannelTest();
            }
        }

        /// <summary>
        /// The test result sets only the source: WMV when the player reports it, Flash otherwise.
        /// If an equal channel is already listed, that existing instance is favorited and returned
        /// instead of the new copy.
        /// </summary>
        private TelevisionChannel AddTestChannel(bool bWMV)
        {
            //Determine the channel type.
            TelevisionChannel chan = new TelevisionChannel(tvChanTest.Name, tvChanTest.Genre, tvChanTest.CountryCode,
                                                           tvChanTest.URL, tvChanTest.Rating, tvChanTest.Description,
                                                           tvChanTest.LogoURL, bWMV ? eChannelSource.ecsWmv : eChannelSource.ecsFlash,
                                                           tvChanTest.NeedsScroll, tvChanTest.XOffset, tvChanTest.YOffset, tvChanTest.XVideoSize, tvChanTest.YVideoSize,
                                                           tvChanTest.XMinTotalSize, tvChanTest.YMinTotalSize);

            TelevisionChannel chanAdded;
            if (!dataModel.AllChannels.Any(c => c.Equals(chan)))
            {
                dataModel.AllChannels.Add(chan);
                chanAdded = chan;
                Logger.Instance().WriteLog(LogLevels.logINFO, "AddTestChannel: adding new channel.");
                IxroVex.UserDataEvents.MusicTelevisionStationOp(UserDataEvents.mtvStationOperations.addnew, chanAdded.URL, chanAdded.Name);
            }
            else
            {
                // ToList makes a snapshot so FindIndex can be used; the entry is then read back
                // from AllChannels at that index.
                int nIndex = dataModel.AllChannels.ToList().FindIndex(c => c.Equals(chan));
                chanAdded = dataModel.AllChannels[nIndex];
                Logger.Instance().WriteLog(LogLevels.logINFO, "AddTestChannel: channel already in our list.");
            }

            //add the channel to favs as well
            AddFav(chanAdded);

            return chanAdded;
        }

        /// <summary>
        /// The field is read into a local first, so the null check and the call use the same
        /// delegate. The channel travels as the sender, or null after a cancel, and the event args
        /// are empty.
        /// </summary>
        void SendTestFinishedEvent(TelevisionChannel chan)
        {
            EventHandler handler = testFinishedHandlers;
            if (handler != null)
            {
                handler(chan, new EventArgs());
            }
        }

        /// <summary>
        /// If no timer is running, this only logs a warning.
        /// </summary>
        void StopTimer()
        {
            if (timer != null)
            {
                Logger.Instance().WriteLog(LogLevels.logINFO, "StopTimer");
                timer.Stop();
                timer = null;
            }
            else
            {
                Logger.Instance().WriteLog(LogLevels.logWARNING, "ODD StopTimer call in MusicTelevisionBusinessLogic");
            }
        }

        /// <summary>
        /// Also used on timeout. With no timer running, StopTimer logs a warning, but the player
        /// test is still cancelled and subscribers still receive a null sender.
        /// </summary>
        public void CancelChannelTest()
        {
            StopTimer();
            gpCLI.CancelTest();
            SendTestFinishedEvent(null);
        }

        #endregion Test Channel stuff





        #region Favorites management

        /// <summary>
        /// If the file is missing, empty or unreadable, FavoriteChannels stays as the constructor
        /// left it, holding only the header. Otherwise it is rebuilt as the header plus the saved
        /// channels, each marked favorite.
        /// </summary>
        void LoadFavs()
        {
            int ver;
            List<TelevisionChannel> retList = LoadChannels(m_strFavsFile, out ver);
            if (retList == null || retList.Count == 0)
                return;

            //There was something already saved
            DataModel.FavoriteChannels.Clear();
            DataModel.FavoriteChannels.Add(m_pHeaderElement);
            foreach (TelevisionChannel item in retList)
            {
                item.IsFavorite = true;
                DataModel.FavoriteChannels.Add(item);
            }
        }

        /// <summary>
        /// Writes each TelevisionChannel in FavoriteChannels, skipping the header, as one channel
        /// element under channelList version 1. It uses the attributes LoadChannels reads and
        /// overwrites the file each time.
        /// </summary>
        void SaveFavs()
        {
            //Save to XML
            XmlDocument doc = new XmlDocument();
            doc.AppendChild(doc.CreateXmlDeclaration("1.0", "UTF-8", null));
            XmlElement xChannelList = doc.CreateElement("channelList");
            xChannelList.SetAttribute("version", "1");

            TelevisionChannel chanTmp;
            XmlElement xNewChannel;
            foreach (TelevisionGenericItem item in DataModel.FavoriteChannels)
            {
                chanTmp = item as TelevisionChannel;
                if (chanTmp != null)
                {
                    xNewChannel = doc.CreateElement("channel");
                    xNewChannel.SetAttribute("name", chanTmp.Name);
                    xNewChannel.SetAttribute("genre", chanTmp.Genre);
                    xNewChannel.SetAttribute("channel_country", chanTmp.CountryCode);
                    xNewChannel.SetAttribute("url", HttpUtility.UrlEncode(chanTmp.URL));
                    xNewChannel.SetAttribute("description", chanTmp.Description);
                    xNewChannel.SetAttribute("logoURL", chanTmp.LogoURL);
                    xNewChannel.SetAttribute("weight", chanTmp.Rating.ToString());
                    xNewChannel.SetAttribute("source_type", ChannelSourceToText(chanTmp.ChannelSource));

                    xNewChannel.SetAttribute("NeedsScroll", chanTmp.NeedsScroll ? "1" : "0");
                    xNewChannel.SetAttribute("XOffset", chanTmp.XOffset.ToString());
                    xNewChannel.SetAttribute("YOffset", chanTmp.YOffset.ToString());
                    xNewChannel.SetAttribute("XVideoSize", chanTmp.XVideoSize.ToString());
                    xNewChannel.SetAttribute("YVideoSize", chanTmp.YVideoSize.ToString());
                    xNewChannel.SetAttribute("XMinTotalSize", chanTmp.XMinTotalSize.ToString());
                    xNewChannel.SetAttribute("YMinTotalSize", chanTmp.YMinTotalSize.ToString());

                    xChannelList.AppendChild(xNewChannel);
                }
            }
            doc.AppendChild(xChannelList);
            doc.Save(m_strFavsFile);
        }

        #endregion Favorites management




        /// <summary>
        /// Runs only while Config.FirstTimeTop5Added is 0, then sets it to 1. It sorts a copy of
        /// AllChannels by Rating, highest first, and passes the first min(5, count) to AddFav.
        /// Channels already in favorites are skipped by AddFav but still take a place. For example,
        /// with 12 channels where two of the top five are already favorites, only three are added.
        /// </summary>
        public void FavBestChannels()
        {
            if (Config.FirstTimeTop5Added == 0)
            {
                List<TelevisionChannel> sortChannels = new List<TelevisionChannel>(dataModel.AllChannels);
                sortChannels.Sort(
                    delegate(TelevisionChannel itc1, TelevisionChannel itc2)
            {
                // Negating the comparison gives descending order.
                return - (itc1.Rating.CompareTo(itc2.Rating));
            });

                int FirstChannellsToAdd = Math.Min(5, sortChannels.Count);
                for (int i = 0; i < FirstChannellsToAdd; ++i)
                {
                    this.AddFav(sortChannels[i]);
                }
                Config.FirstTimeTop5Added = 1;
            }
        }
    }
}
