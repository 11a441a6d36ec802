namespace AutoRip
{
    /// <summary>
    /// Host settings of the bandwidth adaptation (IAutoRipConfig.getRippingThresholdConfig()).
    /// </summary>
    public interface IRippingThresholdConfig
    {
        // kbit/s allowed before anything was measured
        int getStartBandwidth();

        // kbit/s the allowed bandwidth grows per good check
        int getBandwidthIncrementStep();

        // kbit/s of the fastest single stream
        int getMaxBitrate();

        // seconds between two checks per running job, and at most
        int getCheckInterval();
        int getMaxCheckInterval();

        // percent of the nominal bitrate: below the stop threshold the line cannot keep up,
        // from the start threshold on there is room for more
        int getStopThreshold();
        int getStartThreshold();
    }
}
