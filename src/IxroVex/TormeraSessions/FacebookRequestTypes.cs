namespace IxroVex.TormeraSessions
{
    /// <summary>Facebook actions on a radio station or podcast, sent through the session server.</summary>
    public enum FacebookRequestTypes
    {
        Like,
        Unlike,
        Share
    }
}
