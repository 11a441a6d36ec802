namespace ManagedInterfaces
{
    /// <summary>
    /// Persisted values of the automatic ripping bandwidth adaptation
    /// (IAutoRipConfig.getRippingThresholdConfig(), handed to AutoRip.BandwidthThreshold).
    /// </summary>
    public interface IRippingThresholdConfig
    {
        /// <summary>Bandwidth allowed when automatic ripping starts, kbps.</summary>
        int getStartBandwidth();
        /// <summary>Growth of the allowed bandwidth per successful check, kbps.</summary>
        int getBandwidthIncrementStep();
        /// <summary>Highest bitrate of one stream, kbps.</summary>
        int getMaxBitrate();
        /// <summary>Time between two checks, seconds.</summary>
        int getCheckInterval();
        /// <summary>Measured share of the nominal bitrate (percent) below which a job is stopped.</summary>
        int getStopThreshold();
        /// <summary>Measured share of the nominal bitrate (percent) from which another job may start.</summary>
        int getStartThreshold();
    }
}
