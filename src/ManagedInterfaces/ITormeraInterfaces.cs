namespace ManagedInterfaces
{
    /// <summary>
    /// The host's entry object: hands its implementations to the library components.
    /// </summary>
    public interface ITormeraInterfaces
    {
        /// <summary>
        /// Each getter hands one of the host's own service implementations to a component.
        /// </summary>
        ITormeraConfig getTormeraConfig();
        ITormeraKernel getTormeraKernel();
        IFeaturesValidator getFeaturesValidator();
        ITormeraActionsMaster getTormeraActionsMaster();
        ITormeraLogin getTormeraLogin();
        PostProcessing.IPostProcessing getPostProcessing();
    }
}
