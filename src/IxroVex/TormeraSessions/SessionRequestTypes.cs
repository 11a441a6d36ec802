namespace IxroVex.TormeraSessions
{
    /// <summary>Requests to the session server: new session, delete session, ping.</summary>
    internal enum SessionRequestTypes
    {
        Init,
        Invalidate,
        Ping
    }
}
