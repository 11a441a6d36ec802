namespace ManagedInterfaces
{
    /// <summary>
    /// The host's login object.
    /// </summary>
    public interface ITormeraLogin
    {
        ITormeraLoginAccount getCurrentAccount();
        /// <summary>The shared anonymous account whose data seeds a first anonymous run.</summary>
        ITormeraLoginAccount getGlobalAnonymousAccount();
        /// <summary>The listener's onAccountChanged is called on every account change until it is unregistered.</summary>
        void RegisterAccountChangesListener(ITormeraAccountChangesListener listener);
        void UnregisterAccountChangesListener(ITormeraAccountChangesListener listener);
        /// <summary>The sync server refused the current account's credentials.</summary>
        void onAuthenticationFailed();
    }
}
