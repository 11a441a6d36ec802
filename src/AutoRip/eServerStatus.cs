namespace AutoRip
{
    /// <summary>
    /// Connection state of a station; RTBusinessLogic.UpdateServerStatus maps the host's 0-5 onto it.
    /// </summary>
    public enum eServerStatus
    {
        SERVER_IDLE = 0,
        unknown = 0,

        SERVER_DATAFEED = 1,
        busy = 1,

        SERVER_DOWN = 3,
        offline = 3,

        full = 4,

        SERVER_CONNECTION_LOST = 5,
        failed = 5,

        SERVER_DATALOST = 6
    }
}
