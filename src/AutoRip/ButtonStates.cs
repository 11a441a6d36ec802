namespace AutoRip
{
    // mass-recording button: the aliases in each group name the same state
    public enum EnumRippingButtonState
    {
        StartMassRecording = 0,
        rippingToggleRunning = 0,
        normal = 0,

        RemoveMassRecording = 1,
        rippingToggleStopped = 1,
        oRipping = 1,

        softStop = 2
    }

    public enum EnumManualRipButtonState
    {
        StartManualRecording = 0,
        ripActive = 0,

        ripStopped = 1
    }

    public enum EnumOpenRecordingTimerButtonState
    {
        OpenRecordingTimer = 0
    }
}
