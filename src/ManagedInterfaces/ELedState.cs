namespace ManagedInterfaces
{
    /// <summary>
    /// State of a tab's activity LED. Spellings of the same state share a value.
    /// </summary>
    public enum ELedState
    {
        /// <summary>No action registered or running.</summary>
        NoActivity = 0,
        eLedOff = NoActivity,
        idle = NoActivity,

        /// <summary>An active action runs.</summary>
        redCycle = 1,
        eLedBlinking = redCycle,

        /// <summary>Only passive actions run.</summary>
        blueCycle = 2,
        eLedClosed = blueCycle
    }
}
