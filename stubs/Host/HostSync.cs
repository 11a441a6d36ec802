// Native host stand-in: the host's part in the cloud sync and the "Anywhere" file share. It starts
// TormeraSync with its login, a cache folder and its "please wait" window, reads the collections the host
// itself consumes (naming rules, devices), runs the Anywhere HTTP server on the ports of its settings with
// a share wrapper that confirms transfers of the files shared through it, and cleans up on exit.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BelsaTra.Utils;
using IxroVex;
using IxroVex.TormeraSync;
using ManagedInterfaces;

namespace IxroVexHost
{
    // The host's "please wait" window while an account switch syncs.
    public class HostSyncUiService : ITormeraSyncUiService
    {
        public bool IsShowing { get; private set; }

        public void ShowPleaseWait()
        {
            IsShowing = true;
            Logger.Instance().WriteLog(LogLevels.logINFO, "Host: please wait (synchronising the account's collections)");
        }

        public void ClosePleaseWait()
        {
            IsShowing = false;
            Logger.Instance().WriteLog(LogLevels.logINFO, "Host: please wait closed");
        }
    }

    // The host's file shares: a transfer is confirmed only for a file shared under that share and connection.
    public class HostShareWrapper : ITormeraShareWrapper
    {
        private readonly Dictionary<int, string> files = new Dictionary<int, string>();
        private readonly HashSet<string> transfers = new HashSet<string>();

        public void Share(string shareid, string connectionid, int trackId, string path)
        {
            lock (transfers)
            {
                files[trackId] = path;
                transfers.Add(shareid + "/" + trackId + "/" + connectionid);
            }
        }

        public bool WaitForTransferConfirmation(string shareid, string fileid, string transferid)
        {
            lock (transfers)
            {
                return transfers.Contains(shareid + "/" + fileid + "/" + transferid);
            }
        }

        public void RegisterFileTransfer(string shareid, bool transferRunning)
        {
            Logger.Instance().WriteLog(LogLevels.logINFO, "Host: transfer of share " + shareid + (transferRunning ? " started" : " finished"));
        }

        public string GetFilePath(int trackId)
        {
            lock (transfers)
            {
                return files[trackId];
            }
        }
    }

    public class HostSync
    {
        private readonly HostSettings settings;
        private readonly ITormeraLogin login;

        public HostSync(HostSettings settings, ITormeraLogin login)
        {
            this.settings = settings;
            this.login = login;
            UiService = new HostSyncUiService();
            Shares = new HostShareWrapper();
        }

        public HostSyncUiService UiService { get; private set; }
        public HostShareWrapper Shares { get; private set; }
        public AnywhereHTTPServer Anywhere { get; private set; }

        public void Start()
        {
            string cachePath = settings.GetPath("SyncCachePath");
            Directory.CreateDirectory(cachePath);
            TormeraSync.Instance().Init(cachePath + Path.DirectorySeparatorChar, login, settings["UUID"], OnCertificationValidationFailed, UiService);
            Logger.Instance().WriteLog(LogLevels.logINFO, string.Format("Host: synced collections loaded: namingrules {0} items, devices {1} items",
                TormeraSync.Instance().NamingRules.ItemsFromList(string.Empty).Count(), TormeraSync.Instance().Devices.ItemsFromList(string.Empty).Count()));

            Anywhere = new AnywhereHTTPServer(settings["AnywherePorts"].Split(',').ToList(), Shares);
            string url = Anywhere.GetLocalHTTPServer();
            Logger.Instance().WriteLog(LogLevels.logINFO, Anywhere.Start() ? "Host: Anywhere file server at " + url : "Host: Anywhere file server not started");
        }

        public void Stop()
        {
            Anywhere.Stop();
            TormeraSync.Instance().Cleanup();
        }

        // The storage server's TLS certificate failed validation: the host exits.
        private static void OnCertificationValidationFailed()
        {
            Logger.Instance().WriteLog(LogLevels.logERROR, "Host: the storage server's certificate is not valid, exiting");
            Environment.Exit(1);
        }
    }
}
