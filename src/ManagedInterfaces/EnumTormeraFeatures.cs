namespace ManagedInterfaces
{
    /// <summary>
    /// Licensed features. Spellings of the same feature share a value.
    /// </summary>
    public enum EnumTormeraFeatures
    {
        /// <summary>May record radio.</summary>
        IF_RADIO_RECORDING = 0,

        /// <summary>May rip more stations at once and choose the bandwidth limitation.</summary>
        cAutoRipUnlimitedStations = 1,
        EnumTormeraFeatures_AutoRip_ManualLimitationControl = cAutoRipUnlimitedStations
    }
}
