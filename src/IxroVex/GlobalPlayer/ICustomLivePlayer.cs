namespace GlobalPlayer
{
    /// <summary>
    /// a player outside the global player that plays the items of a play list (e.g. Music TV)
    /// </summary>
    public interface ICustomLivePlayer
    {
        bool PlayItem(object item);
    }
}
