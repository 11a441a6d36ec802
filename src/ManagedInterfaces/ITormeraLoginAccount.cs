namespace ManagedInterfaces
{
    /// <summary>
    /// A user account.
    /// </summary>
    public interface ITormeraLoginAccount
    {
        /// <summary>A whole header line "Name: value" for the sync server.</summary>
        string AuthenticationHeader { get; }
        /// <summary>Base URL of the sync server, ending with "/".</summary>
        string BaseUrl { get; }
        /// <summary>
        /// Plain credentials of the account, next to the flag telling whether it is anonymous.
        /// </summary>
        string Username { get; }
        string Password { get; }
        bool IsAnonymous { get; }
    }
}
