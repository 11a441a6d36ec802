/*
 * Filter settings for radio stations, each exposed as a get/set pair of plain ints and bools: the
 * settings view, stream type and multi-stream choice, and recodability minimums. Each codec (MP3,
 * WMA, AAC) also has a minimum bitrate and an enable flag, given once for browsing and once for
 * mass ripping.
 */
namespace ManagedInterfaces
{
    /// <summary>
    /// Persisted radio station filter. A bitrate of -1 means "no minimum".
    /// </summary>
    public interface IRadioStationsRestrictionsCfg
    {
        /// <summary>0 simple, 1 advanced.</summary>
        int getCurrentSettingsView();
        void setCurrentSettingsView(int view);
        /// <summary>An eStreamFilterType.</summary>
        int getSimpleSettingsValidStreamType();
        void setSimpleSettingsValidStreamType(int streamType);
        /// <summary>An eMultiStreams.</summary>
        int getShowMultiStreamsFilter();
        void setShowMultiStreamsFilter(int filter);
        int getMinRecodability();
        void setMinRecodability(int recodability);

        /// <summary>
        /// Browse group: each codec has its own minimum bitrate and its own enable flag.
        /// </summary>
        int getMinMP3BrowseBitrate();
        void setMinMP3BrowseBitrate(int bitrate);
        int getMinWMABrowseBitrate();
        void setMinWMABrowseBitrate(int bitrate);
        int getMinAACBrowseBitrate();
        void setMinAACBrowseBitrate(int bitrate);
        bool getEnableMP3Browse();
        void setEnableMP3Browse(bool enable);
        bool getEnableWMABrowse();
        void setEnableWMABrowse(bool enable);
        bool getEnableAACBrowse();
        void setEnableAACBrowse(bool enable);

        /// <summary>
        /// Mass ripping group: the same codec set as the browse group, but through separate
        /// members.
        /// </summary>
        int getMinMP3MassRippingBitrate();
        void setMinMP3MassRippingBitrate(int bitrate);
        int getMinWMAMassRippingBitrate();
        void setMinWMAMassRippingBitrate(int bitrate);
        int getMinAACMassRippingBitrate();
        void setMinAACMassRippingBitrate(int bitrate);
        bool getEnableMP3MassRipping();
        void setEnableMP3MassRipping(bool enable);
        bool getEnableWMAMassRipping();
        void setEnableWMAMassRipping(bool enable);
        bool getEnableAACMassRipping();
        void setEnableAACMassRipping(bool enable);

        /// <summary>
        /// Recodability minimums per context, as separate members from getMinRecodability above.
        /// </summary>
        int getBrowsingMinRecodability();
        void setBrowsingMinRecodability(int recodability);
        int getMassRippingMinRecodability();
        void setMassRippingMinRecodability(int recodability);
    }
}
