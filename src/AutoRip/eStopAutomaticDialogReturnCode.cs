namespace AutoRip
{
    /// <summary>
    /// Answer of the host's "stop automatic recording" dialog; cancel leaves everything running.
    /// </summary>
    public enum eStopAutomaticDialogReturnCode
    {
        cancel = 0,
        stopAtEOT = 1,
        softStop = 2,
        endSoftStop = 3
    }
}
