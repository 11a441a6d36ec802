namespace GlobalPlayer
{
    /// <summary>
    /// where the video is shown
    /// </summary>
    public enum VideoHostState
    {
        Miniplayer,
        MainTab,
        ItemDisplayOnlyMode,
        Detached
    }
}
