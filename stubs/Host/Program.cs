// Native host stand-in: the program that loads the library in the product. It reads its settings,
// configures the log, hands the library its interfaces, starts the library's start classes in the order
// the code needs, runs the main thread's Dispatcher, hands each line of standard input to the radio tab
// (HostRadio.Command) and shuts everything down when standard input closes or on Ctrl+C.
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows.Threading;
using BelsaTra.Utils;
using IxroVex;
using IxroVex.TormeraEvents;
using JabberNetWrapper;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;

namespace IxroVexHost
{
    public class HostApp
    {
        public HostApp(HostSettings settings)
        {
            Interfaces = new HostInterfaces(settings);
            Sync = new HostSync(settings, Interfaces.Login);
            MusicOrganizer = new HostMusicOrganizer();
            Podcasts = new HostPodcasts(Interfaces);
            Services = new HostServices(Interfaces);
            Radio = new HostRadio(Interfaces);
        }

        public HostInterfaces Interfaces { get; private set; }
        private HostMusicTelevision musicTelevision;
        public HostSync Sync { get; private set; }
        public HostMusicOrganizer MusicOrganizer { get; private set; }
        public HostServices Services { get; private set; }
        public HostRadio Radio { get; private set; }
        public HostPodcasts Podcasts { get; private set; }

        // Called on the main thread, which runs the Dispatcher.
        public void Start()
        {
            HostSettings settings = Interfaces.Settings;
            UIDispatcher.Init(Dispatcher.CurrentDispatcher);

            TormeraInfo.Instance.AppVersion = settings["AppVersion"];
            TormeraInfo.Instance.Language = settings["Language"];
            TormeraInfo.Instance.AnonymousLoginUsername = settings["AnonymousUsername"];
            TormeraInfo.Instance.JabberId = string.IsNullOrEmpty(settings["Username"]) ? string.Empty : IxroVex.Utils.Base32.Encode(settings["Username"]) + "@" + settings["XmppServer"];

            Services.Start();
            Sync.Start();
            XmppConnection.XmppEncryption = false;     // the XMPP server on loopback offers no TLS
            TormeraEventsFacade.Instance.Start(Interfaces.Login, settings["UUID"], settings["XmppServer"], settings["XmppAnonymousServer"]);
            Interfaces.Kernel.initializeComponentsAndInterfaces();
            Logger.Instance().WriteLog(LogLevels.logINFO, "Host: session " + IxroVex.TormeraSessions.TormeraSession.Instance.SessionId + " opened");
            Podcasts.Start();
            musicTelevision = new HostMusicTelevision(settings);
            musicTelevision.Start(Interfaces);
            ArtistBrowserWindow.Show();
            MusicOrganizer.Start();
            Radio.Start();
        }

        public void Stop()
        {
            RunQueue();     // what the main thread was handed before the host closes
            TormeraStatus.Instance.ShutDownInProgress = true;
            string sessionId = IxroVex.TormeraSessions.TormeraSession.Instance.SessionId;
            Podcasts.Stop();
            MusicOrganizer.Stop();
            Radio.Stop();
            musicTelevision.Stop();
            Interfaces.Kernel.uninitializeComponents();
            TormeraEventsFacade.Instance.Stop();
            Sync.Stop();
            Services.Stop();
            Logger.Instance().WriteLog(LogLevels.logINFO, "Host: session " + sessionId + " deleted, components uninitialised");
        }

        // Runs the main thread's Dispatcher until the operations queued so far have run.
        public static void RunQueue()
        {
            var frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, (Action)(() => frame.Continue = false));
            Dispatcher.PushFrame(frame);
        }

        public static void ConfigureLog(string logFile)
        {
            var layout = new PatternLayout("%date{HH:mm:ss,fff} %-5level [%thread] %message%newline");
            layout.ActivateOptions();
            var console = new ConsoleAppender { Layout = layout };
            console.ActivateOptions();
            var file = new FileAppender { File = logFile, AppendToFile = false, Layout = layout };
            file.ActivateOptions();
            BasicConfigurator.Configure(console, file);
        }

        [STAThread]
        public static int Main(string[] args)
        {
            string settingsPath = args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "host.settings");
            var settings = new HostSettings(settingsPath);
            ConfigureLog(settings.GetPath("LogFile"));
            WebRequest.DefaultWebProxy = new WebProxy(settings["Proxy"]);
            ServicePointManager.DefaultConnectionLimit = 16; // the proxy stands for many servers: not 2 connections for all of them
            ThreadPool.SetMinThreads(16, 16); // mono's synchronous web requests wait for pool threads
            HostServices.TrustCertificate(settings.GetPath("ProxyCertificate"));

            var app = new HostApp(settings);
            var running = new DispatcherFrame();
            Dispatcher dispatcher = Dispatcher.CurrentDispatcher;
            Action exit = () => dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() => running.Continue = false));
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; exit(); };
            new Thread(() =>
            {
                string line;
                while ((line = Console.In.ReadLine()) != null)
                {
                    string command = line;
                    dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() => app.Radio.Command(command)));
                }
                exit();
            }) { IsBackground = true }.Start();

            app.Start();
            Dispatcher.PushFrame(running);
            app.Stop();
            return 0;
        }
    }
}
