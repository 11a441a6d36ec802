// Native host stand-in: the host's login object and its account store. The signed-in account comes from
// the settings; SwitchAccount changes it and tells every registered ITormeraAccountChangesListener. The login
// view's model (TormeraLoginDataModel) shows the signed-in account from the start and after each switch.
using System;
using System.Collections.Generic;
using System.Text;
using BelsaTra.Utils;
using IxroVex;
using ManagedInterfaces;

namespace IxroVexHost
{
    public class HostAccount : ITormeraLoginAccount
    {
        public HostAccount(string username, string password, bool isAnonymous, string baseUrl)
        {
            Username = username;
            Password = password;
            IsAnonymous = isAnonymous;
            BaseUrl = baseUrl;
        }

        public string Username { get; private set; }
        public string Password { get; private set; }
        public bool IsAnonymous { get; private set; }
        public string BaseUrl { get; private set; }

        public string AuthenticationHeader
        {
            get { return "Authorization: Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(Username + ":" + Password)); }
        }
    }

    public class HostLogin : ITormeraLogin
    {
        private readonly List<ITormeraAccountChangesListener> listeners = new List<ITormeraAccountChangesListener>();
        private readonly HostSettings settings;
        private ITormeraLoginAccount currentAccount;

        public HostLogin(HostSettings settings)
        {
            this.settings = settings;
            currentAccount = string.IsNullOrEmpty(settings["Username"]) ? AnonymousAccount() : new HostAccount(settings["Username"], settings["Password"], false, settings["SyncBaseUrl"]);
            ShowAccount();
        }

        public int AuthenticationFailures { get; private set; }

        public ITormeraLoginAccount getCurrentAccount()
        {
            return currentAccount;
        }

        public ITormeraLoginAccount getGlobalAnonymousAccount()
        {
            return new HostAccount(settings["GlobalAnonymousUsername"], string.Empty, true, settings["SyncBaseUrl"]);
        }

        public void RegisterAccountChangesListener(ITormeraAccountChangesListener listener)
        {
            lock (listeners)
            {
                listeners.Add(listener);
            }
        }

        public void UnregisterAccountChangesListener(ITormeraAccountChangesListener listener)
        {
            lock (listeners)
            {
                listeners.Remove(listener);
            }
        }

        public void onAuthenticationFailed()
        {
            AuthenticationFailures++;
            Logger.Instance().WriteLog(LogLevels.logERROR, "Host: the server refused the credentials of " + currentAccount.Username);
        }

        // Signs in another account (null username: the anonymous account) and tells the listeners.
        public void SwitchAccount(string username, string password, bool keepSyncData)
        {
            currentAccount = string.IsNullOrEmpty(username) ? AnonymousAccount() : new HostAccount(username, password, false, settings["SyncBaseUrl"]);
            Logger.Instance().WriteLog(LogLevels.logINFO, "Host: account changed to " + currentAccount.Username);
            ShowAccount();
            ITormeraAccountChangesListener[] current;
            lock (listeners)
            {
                current = listeners.ToArray();
            }
            foreach (ITormeraAccountChangesListener listener in current)
            {
                listener.onAccountChanged(currentAccount, keepSyncData);
            }
        }

        // The login view shows the signed-in user's name, none for the anonymous account; the host signs in no
        // Facebook user.
        private void ShowAccount()
        {
            TormeraLoginDataModel.Instance.LoginedUsername = currentAccount.IsAnonymous ? string.Empty : currentAccount.Username;
            TormeraLoginDataModel.Instance.IsFbLogined = false;
        }

        private ITormeraLoginAccount AnonymousAccount()
        {
            return new HostAccount(settings["AnonymousUsername"], string.Empty, true, settings["SyncBaseUrl"]);
        }
    }
}
