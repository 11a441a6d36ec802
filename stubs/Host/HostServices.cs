// Native host stand-in: the services the host starts around the library: the usage-events session, the
// choice of the best view server, the main thread's watchdog (pings answered on the Dispatcher), and trust in
// the TLS certificate of the stand-in servers reached through the proxy.
using System;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Threading;
using BelsaTra.Utils;
using IxroVex;
using IxroVex.Utils;

namespace IxroVexHost
{
    public class HostServices
    {
        private readonly HostInterfaces interfaces;

        public HostServices(HostInterfaces interfaces)
        {
            this.interfaces = interfaces;
        }

        public ThreadPingMonitor PingMonitor { get; private set; }

        // Called on the main thread before the library's components start.
        public void Start()
        {
            HostSettings settings = interfaces.Settings;
            UserDataEvents.StartSession(settings["EventsServer"], settings["AppVersion"], settings["UUID"], settings["AnonymousUsername"],
                int.Parse(settings["RegistrationType"]), int.Parse(settings["ProductType"]));
            Logger.Instance().WriteLog(LogLevels.logINFO, "Host: usage events session requested from " + settings["EventsServer"]);

            TormeraViewServers.Initialize(interfaces.Config.getCommonConfig());

            Dispatcher dispatcher = Dispatcher.CurrentDispatcher;
            PingMonitor = new ThreadPingMonitor("main thread");
            PingMonitor.OnPingRequested += () => dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)PingMonitor.Ping);
            PingMonitor.Start();
        }

        public void Stop()
        {
            PingMonitor.Stop();
            Logger.Instance().WriteLog(LogLevels.logINFO, "Host: usage events session " + UserDataEvents.SessionId + " open, ending it");
            UserDataEvents.StopSession();
            Logger.Instance().WriteLog(LogLevels.logINFO, "Host: usage events session ended; view server in use: " + TormeraViewServers.BestServer);
        }

        // Trusts the one certificate in the file (the stand-in servers write it at start), nothing else.
        public static void TrustCertificate(string certificatePath)
        {
            ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, errors) =>
                certificate != null && certificate.GetCertHashString() == new X509Certificate(certificatePath).GetCertHashString();
        }
    }
}
