namespace ManagedInterfaces
{
    /// <summary>
    /// The licence authority.
    /// </summary>
    public interface IFeaturesValidator
    {
        /// <summary>
        /// True when the licence allows the feature; showDialog false checks silently,
        /// true lets the host tell the user (e.g. offer the upgrade) when it is not allowed.
        /// </summary>
        bool isFeatureAllowed(EnumTormeraFeatures feature, bool showDialog);
    }
}
