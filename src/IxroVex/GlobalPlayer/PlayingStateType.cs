namespace GlobalPlayer
{
    /// <summary>
    /// transport state of a player (PlayerDataModel)
    /// </summary>
    public enum PlayingStateType
    {
        Idle,
        Buffering,
        Playing,
        Paused,
        PlayingError
    }
}
