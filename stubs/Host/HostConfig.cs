// Native host stand-in: the host's configuration objects, read from and written to the settings file.
using System;
using System.Globalization;
using ManagedInterfaces;

namespace IxroVexHost
{
    public class HostCommonConfig : ICommonConfig
    {
        private readonly HostSettings settings;

        public HostCommonConfig(HostSettings settings)
        {
            this.settings = settings;
        }

        public string getCountryCodeFromServer()
        {
            return settings["CountryCode"];
        }

        public string getLanguage()
        {
            return settings["Language"];
        }

        public string getLatitudeFromServer()
        {
            return settings["Latitude"];
        }

        public string getLongitudeFromServer()
        {
            return settings["Longitude"];
        }

        public bool getShowPinCategoriesWarningMessage()
        {
            return settings["ShowPinCategoriesWarningMessage"] != "false";
        }

        public void setShowPinCategoriesWarningMessage(bool show)
        {
            settings["ShowPinCategoriesWarningMessage"] = show ? "true" : "false";
        }

        public string getDefaultTormeraViewServer()
        {
            return settings["DefaultViewServer"];
        }

        public void setDefaultTormeraViewServer(string server)
        {
            settings["DefaultViewServer"] = server;
        }

        public string getTormeraViewServersPath()
        {
            return settings.GetPath("ViewServersPath");
        }

        public DateTime getTormeraViewServersDiscoveryTime()
        {
            DateTime time;
            return DateTime.TryParse(settings["ViewServersDiscoveryTime"], CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out time) ? time : DateTime.MinValue;
        }

        public void setTormeraViewServersDiscoveryTime(DateTime time)
        {
            settings["ViewServersDiscoveryTime"] = time.ToString("o", CultureInfo.InvariantCulture);
        }
    }

    public class HostConfig : ITormeraConfig
    {
        private readonly HostCommonConfig commonConfig;
        private readonly HostPodcastConfig podcastConfig;

        public HostConfig(HostSettings settings)
        {
            commonConfig = new HostCommonConfig(settings);
            AutoRip = new HostAutoRipConfig(settings);
            podcastConfig = new HostPodcastConfig(settings);
        }

        public HostAutoRipConfig AutoRip { get; private set; }

        public ICommonConfig getCommonConfig()
        {
            return commonConfig;
        }

        public IAutoRipConfig getAutoRipConfig()
        {
            return AutoRip;
        }

        public IPodcastConfig getPodcastConfig()
        {
            return podcastConfig;
        }
    }
}
