namespace AutoRip
{
    // bitrate bounds for the host's wish-hunting observer (kbit/s)
    public interface IRadioStationsRestrictionsDataModel
    {
        int ObserverMinMp3Bitrate { get; }
        int ObserverMaxMp3Bitrate { get; }
        int ObserverMinAacBitrate { get; }
        int ObserverMaxAacBitrate { get; }
        bool ObserverIsAacEnabled { get; }
    }
}
