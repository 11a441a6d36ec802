using System;

namespace AutoRip
{
    /// <summary>
    /// Compares the bytes the settled ripping jobs really received with their nominal bitrates
    /// and tells the RipperManager whether the line is overloaded or has room for one more station.
    /// </summary>
    public class BandwidthThreshold
    {
        public enum eAction
        {
            shouldKeep,
            shouldStop,
            shouldStart
        }

        private IRippingThresholdConfig _config;
        private long _lastTime;

        public BandwidthThreshold(IRippingThresholdConfig config)
        {
            if (config == null)
            {
                throw new ArgumentNullException("config");
            }
            _config = config;
        }

        public int StartBandwidth
        {
            get { return _config.getStartBandwidth(); }
        }

        public int BandwidthIncrementStep
        {
            get { return _config.getBandwidthIncrementStep(); }
        }

        public int MaxBitrate
        {
            get { return _config.getMaxBitrate(); }
        }

        /// <summary>
        /// UTC ticks of the previous check; 0 = no previous check (the check timer was stopped).
        /// </summary>
        public long LastTime
        {
            get { return _lastTime; }
            set { _lastTime = value; }
        }

        /// <summary>
        /// Check interval: a new station needs longer to settle the more jobs share the line.
        /// </summary>
        public TimeSpan GetTimerTickcount(int runningServers)
        {
            int seconds = Math.Max(1, _config.getCheckInterval()) * Math.Max(1, runningServers);
            return TimeSpan.FromSeconds(Math.Min(seconds, Math.Max(1, _config.getMaxCheckInterval())));
        }

        /// <param name="nominalBandwidth">sum of the nominal bitrates (kbit/s) of the settled jobs</param>
        /// <param name="downloadedBytes">bytes received since the previous check</param>
        /// <param name="runningServers">number of settled jobs</param>
        public eAction CheckAction(int nominalBandwidth, long downloadedBytes, int runningServers)
        {
            long now = DateTime.UtcNow.Ticks;
            long last = _lastTime;
            _lastTime = now;

            if (runningServers <= 0 || nominalBandwidth <= 0)
            {
                // nothing settled to measure: the line carries nothing of ours yet
                return eAction.shouldStart;
            }
            if (last == 0 || now <= last)
            {
                // first check since the timer started: this one only sets the time base
                return eAction.shouldKeep;
            }

            double seconds = (double)(now - last) / TimeSpan.TicksPerSecond;
            double receivedKbps = downloadedBytes * 8 / 1000.0 / seconds;
            double percent = receivedKbps * 100 / nominalBandwidth;

            if (percent < _config.getStopThreshold())
            {
                return eAction.shouldStop;
            }
            if (percent >= _config.getStartThreshold())
            {
                return eAction.shouldStart;
            }
            return eAction.shouldKeep;
        }
    }
}
