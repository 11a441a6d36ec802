namespace AutoRip
{
    /// <summary>
    /// Both ripping limits are passed together in a single call.
    /// </summary>
    public interface IRipperManagerLimits
    {
        // int.MaxValue = no limit; bandwidth in kbit/s
        void SetLimits(int maxRippingThreads, int maxBandwidth);
    }
}
