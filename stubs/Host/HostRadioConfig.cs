// Native host stand-in: the host's radio (AutoRip) settings, its station restrictions and the thresholds of
// the ripper's bandwidth check, read from and written to the settings file (keys "Radio...").
using System.Globalization;
using AutoRip;
using ManagedInterfaces;

namespace IxroVexHost
{
    public class HostRadioSettings
    {
        private readonly HostSettings settings;

        public HostRadioSettings(HostSettings settings)
        {
            this.settings = settings;
        }

        protected string Text(string key)
        {
            return settings["Radio" + key];
        }

        protected int Int(string key)
        {
            return int.Parse(Text(key), CultureInfo.InvariantCulture);
        }

        protected bool Bool(string key)
        {
            return Text(key) == "true";
        }

        protected void Set(string key, object value)
        {
            settings["Radio" + key] = value is bool ? ((bool)value ? "true" : "false") : System.Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }

    public class HostAutoRipConfig : HostRadioSettings, IAutoRipConfig, IRippingThresholdConfig
    {
        private readonly HostSettings settings;

        public HostAutoRipConfig(HostSettings settings) : base(settings)
        {
            this.settings = settings;
            Restrictions = new HostRadioStationsRestrictionsCfg(settings);
        }

        public HostRadioStationsRestrictionsCfg Restrictions { get; private set; }

        public string getActiveFavoriteListName()
        {
            return Text("ActiveFavoriteList");
        }

        public void setActiveFavoriteListName(string name)
        {
            Set("ActiveFavoriteList", name);
        }

        public int getSortType()
        {
            return Int("SortType");
        }

        public void setSortType(int sortType)
        {
            Set("SortType", sortType);
        }

        public bool getDebugShowRipCutSDK()
        {
            return Bool("DebugShowRipCutSDK");
        }

        public bool getDontBotherQualityWarning()
        {
            return Bool("DontBotherQualityWarning");
        }

        public bool getHideUnlicensedStations()
        {
            return Bool("HideUnlicensedStations");
        }

        public bool isUserInGemaRestrictedCountry()
        {
            return Bool("GemaRestrictedCountry");
        }

        public int getPreviewFavoriteServers()
        {
            return Int("PreviewFavoriteServers");
        }

        public IRadioStationsRestrictionsCfg getRadioStationsRestrictionsCfg()
        {
            return Restrictions;
        }

        public string getAutoRipLocalAppDataFolder()
        {
            string folder = settings.GetPath("RadioFolder");
            System.IO.Directory.CreateDirectory(folder);
            return folder + System.IO.Path.DirectorySeparatorChar;
        }

        public string getListServersCount()
        {
            return Text("ListServersCount");
        }

        public int getMaxNrOfServers()
        {
            return Int("MaxNrOfServers");
        }

        public void setMaxNrOfServers(int count)
        {
            Set("MaxNrOfServers", count);
        }

        public bool getLimitServers()
        {
            return Bool("LimitServers");
        }

        public void setLimitServers(bool limit)
        {
            Set("LimitServers", limit);
        }

        public string getBandwidthLimits()
        {
            return Text("BandwidthLimits");
        }

        public int getUserBandwidth()
        {
            return Int("UserBandwidth");
        }

        public void setUserBandwidth(int kbps)
        {
            Set("UserBandwidth", kbps);
        }

        public bool getLimitBandwidth()
        {
            return Bool("LimitBandwidth");
        }

        public void setLimitBandwidth(bool limit)
        {
            Set("LimitBandwidth", limit);
        }

        public IRippingThresholdConfig getRippingThresholdConfig()
        {
            return this;
        }

        public int getSoftStopTimeOut()
        {
            return Int("SoftStopTimeOut");
        }

        // the answer the host's "stop automatic recording" dialog gives (an eStopAutomaticDialogReturnCode name)
        public string getStopAllDialogAnswer()
        {
            return Text("StopAllDialogAnswer");
        }

        // artists whose tracks are never wish-hunted
        public string[] getNegativeFilter()
        {
            return Text("NegativeFilter").Split(new[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);
        }

        public int getStartBandwidth()
        {
            return Int("StartBandwidth");
        }

        public int getBandwidthIncrementStep()
        {
            return Int("BandwidthIncrementStep");
        }

        public int getMaxBitrate()
        {
            return Int("MaxBitrate");
        }

        public int getCheckInterval()
        {
            return Int("CheckInterval");
        }

        public int getMaxCheckInterval()
        {
            return Int("MaxCheckInterval");
        }

        public int getStopThreshold()
        {
            return Int("StopThreshold");
        }

        public int getStartThreshold()
        {
            return Int("StartThreshold");
        }
    }

    public class HostRadioStationsRestrictionsCfg : HostRadioSettings, IRadioStationsRestrictionsCfg
    {
        public HostRadioStationsRestrictionsCfg(HostSettings settings) : base(settings)
        {
        }

        public int getCurrentSettingsView()
        {
            return Int("CurrentSettingsView");
        }

        public void setCurrentSettingsView(int view)
        {
            Set("CurrentSettingsView", view);
        }

        public int getSimpleSettingsValidStreamType()
        {
            return Int("SimpleSettingsValidStreamType");
        }

        public void setSimpleSettingsValidStreamType(int streamType)
        {
            Set("SimpleSettingsValidStreamType", streamType);
        }

        public int getShowMultiStreamsFilter()
        {
            return Int("ShowMultiStreamsFilter");
        }

        public void setShowMultiStreamsFilter(int filter)
        {
            Set("ShowMultiStreamsFilter", filter);
        }

        public int getMinRecodability()
        {
            return Int("MinRecodability");
        }

        public void setMinRecodability(int recodability)
        {
            Set("MinRecodability", recodability);
        }

        public int getMinMP3BrowseBitrate()
        {
            return Int("MinMP3BrowseBitrate");
        }

        public void setMinMP3BrowseBitrate(int bitrate)
        {
            Set("MinMP3BrowseBitrate", bitrate);
        }

        public int getMinWMABrowseBitrate()
        {
            return Int("MinWMABrowseBitrate");
        }

        public void setMinWMABrowseBitrate(int bitrate)
        {
            Set("MinWMABrowseBitrate", bitrate);
        }

        public int getMinAACBrowseBitrate()
        {
            return Int("MinAACBrowseBitrate");
        }

        public void setMinAACBrowseBitrate(int bitrate)
        {
            Set("MinAACBrowseBitrate", bitrate);
        }

        public bool getEnableMP3Browse()
        {
            return Bool("EnableMP3Browse");
        }

        public void setEnableMP3Browse(bool enable)
        {
            Set("EnableMP3Browse", enable);
        }

        public bool getEnableWMABrowse()
        {
            return Bool("EnableWMABrowse");
        }

        public void setEnableWMABrowse(bool enable)
        {
            Set("EnableWMABrowse", enable);
        }

        public bool getEnableAACBrowse()
        {
            return Bool("EnableAACBrowse");
        }

        public void setEnableAACBrowse(bool enable)
        {
            Set("EnableAACBrowse", enable);
        }

        public int getMinMP3MassRippingBitrate()
        {
            return Int("MinMP3MassRippingBitrate");
        }

        public void setMinMP3MassRippingBitrate(int bitrate)
        {
            Set("MinMP3MassRippingBitrate", bitrate);
        }

        public int getMinWMAMassRippingBitrate()
        {
            return Int("MinWMAMassRippingBitrate");
        }

        public void setMinWMAMassRippingBitrate(int bitrate)
        {
            Set("MinWMAMassRippingBitrate", bitrate);
        }

        public int getMinAACMassRippingBitrate()
        {
            return Int("MinAACMassRippingBitrate");
        }

        public void setMinAACMassRippingBitrate(int bitrate)
        {
            Set("MinAACMassRippingBitrate", bitrate);
        }

        public bool getEnableMP3MassRipping()
        {
            return Bool("EnableMP3MassRipping");
        }

        public void setEnableMP3MassRipping(bool enable)
        {
            Set("EnableMP3MassRipping", enable);
        }

        public bool getEnableWMAMassRipping()
        {
            return Bool("EnableWMAMassRipping");
        }

        public void setEnableWMAMassRipping(bool enable)
        {
            Set("EnableWMAMassRipping", enable);
        }

        public bool getEnableAACMassRipping()
        {
            return Bool("EnableAACMassRipping");
        }

        public void setEnableAACMassRipping(bool enable)
        {
            Set("EnableAACMassRipping", enable);
        }

        public int getBrowsingMinRecodability()
        {
            return Int("BrowsingMinRecodability");
        }

        public void setBrowsingMinRecodability(int recodability)
        {
            Set("BrowsingMinRecodability", recodability);
        }

        public int getMassRippingMinRecodability()
        {
            return Int("MassRippingMinRecodability");
        }

        public void setMassRippingMinRecodability(int recodability)
        {
            Set("MassRippingMinRecodability", recodability);
        }
    }
}
