namespace GlobalPlayer
{
    /// <summary>
    /// size of the video window: single, double or full screen
    /// </summary>
    public enum VideoDialogModeType
    {
        X1,
        X2,
        FullScreen
    }
}
