namespace MusicTelevision
{
    /// <summary>
    /// kind of stream of a TV channel (channel XML attribute source_type "wmv" / "flash")
    /// </summary>
    public enum eChannelSource
    {
        ecsUnknown,
        ecsWmv,
        ecsFlash
    }
}
