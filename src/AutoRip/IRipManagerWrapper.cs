namespace AutoRip
{
    /// <summary>
    /// The host's ripper factory, handed in by RTBusinessLogic.SetRipManagerWrapper.
    /// </summary>
    public interface IRipManagerWrapper
    {
        IRippingWrapper CreateRippingWrapper(IRTListServerItem item);
    }
}
