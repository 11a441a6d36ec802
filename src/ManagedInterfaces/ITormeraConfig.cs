namespace ManagedInterfaces
{
    /// <summary>
    /// The host's persisted settings, per area.
    /// </summary>
    public interface ITormeraConfig
    {
        /// <summary>
        /// One getter per settings area: auto rip, common and podcast.
        /// </summary>
        IAutoRipConfig getAutoRipConfig();
        ICommonConfig getCommonConfig();
        IPodcastConfig getPodcastConfig();
    }
}
