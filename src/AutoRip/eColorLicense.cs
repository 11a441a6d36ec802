namespace AutoRip
{
    /// <summary>
    /// Content licence colour of a station; the numbers are the view server's Station.Color codes.
    /// </summary>
    public enum eColorLicense
    {
        UNKNOWN = 0,

        NOTALLOWED = 1,
        colorBlack = 1,

        ALLOWED = 2,
        USER_COULD_NOT_REMOVE = 3
    }
}
