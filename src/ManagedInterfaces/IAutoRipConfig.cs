namespace ManagedInterfaces
{
    /// <summary>
    /// Persisted radio (AutoRip) settings.
    /// </summary>
    public interface IAutoRipConfig
    {
        string getActiveFavoriteListName();
        void setActiveFavoriteListName(string name);
        int getSortType();
        void setSortType(int sortType);

        bool getDebugShowRipCutSDK();
        bool getDontBotherQualityWarning();
        bool getHideUnlicensedStations();
        bool isUserInGemaRestrictedCountry();

        int getPreviewFavoriteServers();
        IRadioStationsRestrictionsCfg getRadioStationsRestrictionsCfg();
        /// <summary>Folder for the radio's local files, ending with a path separator.</summary>
        string getAutoRipLocalAppDataFolder();

        /// <summary>Selectable station counts, a list text such as "2, 5, 10".</summary>
        string getListServersCount();
        int getMaxNrOfServers();
        void setMaxNrOfServers(int count);
        bool getLimitServers();
        void setLimitServers(bool limit);
        /// <summary>Selectable bandwidth limits in kbps, a list text such as "256, 512, 1024".</summary>
        string getBandwidthLimits();
        int getUserBandwidth();
        void setUserBandwidth(int kbps);
        bool getLimitBandwidth();
        void setLimitBandwidth(bool limit);

        AutoRip.IRippingThresholdConfig getRippingThresholdConfig();
        /// <summary>Soft stop time-out in minutes.</summary>
        int getSoftStopTimeOut();
    }
}
