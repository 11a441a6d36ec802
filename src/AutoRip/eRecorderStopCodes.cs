namespace AutoRip
{
    /// <summary>
    /// Stop codes handed to IRippingWrapper.Stop and reported back through RTBusinessLogic.OnRipperStopped.
    /// RTRecordingTimerBusinessLogic reads 10 as connection error and 6 as cancelled by the user;
    /// eRecordingTimerStopCode.job_priority travels the same channel and keeps its own number.
    /// </summary>
    public enum eRecorderStopCodes
    {
        stop_on_user_impulse = 6,
        task_done = 7,
        rip_setting_changed = 8,
        bad_connection = 10
    }
}
