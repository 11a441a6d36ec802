// Native host stand-in: its Music TV part. The Music TV settings (IMusicTelevisionConfig, kept in the settings
// file), a plain native player for TV channels (IGlobalPlayerCLIHelper: it opens a channel's URL over HTTP and
// reports what it found there; IVolumeControlListener: it takes the global player's volume and mute, registered
// at start with the settings' start values) and the start of the Music TV component: its business logic on the
// UI thread, its channel-list loader on a worker thread.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using BelsaTra.Utils;
using GlobalPlayer;
using ManagedInterfaces;
using MusicTelevision;

namespace IxroVexHost
{
    public class HostMusicTelevisionConfig : IMusicTelevisionConfig
    {
        private readonly HostSettings settings;

        public HostMusicTelevisionConfig(HostSettings settings)
        {
            this.settings = settings;
        }

        private int GetInt(string key)
        {
            int value;
            return int.TryParse(settings[key], out value) ? value : 0;
        }

        public string MusicTelevisionUserFolderPath
        {
            get { return settings.GetPath("MusicTelevisionFolder"); }
        }

        public string BaseURLIdentifier
        {
            get { return settings["MusicTelevisionLogoIdentifier"]; }
        }

        public string BaseURLonCDN
        {
            get { return settings["MusicTelevisionCDN"]; }
        }

        public int FirstTimeTop5Added
        {
            get { return GetInt("MusicTelevisionFirstTimeTop5Added"); }
            set { settings["MusicTelevisionFirstTimeTop5Added"] = value.ToString(); }
        }

        public string LastUpdate
        {
            get { return settings["MusicTelevisionLastUpdate"]; }
            set { settings["MusicTelevisionLastUpdate"] = value; }
        }

        public int MyFileVersion
        {
            get { return GetInt("MusicTelevisionFileVersion"); }
            set { settings["MusicTelevisionFileVersion"] = value.ToString(); }
        }

        public string CurrentCountry
        {
            get { return settings["CountryCode"]; }
        }

        public string UpdateURL
        {
            get { return settings["MusicTelevisionUpdateURL"]; }
        }

        public string VersionURL
        {
            get { return settings["MusicTelevisionVersionURL"]; }
        }

        public int UpdateDelay
        {
            get { return GetInt("MusicTelevisionUpdateDelay"); }
        }
    }

    public class HostTvPlayer : IGlobalPlayerCLIHelper, IVolumeControlListener
    {
        private int testNumber;
        private volatile string testFound;

        // the volume (percent) and mute of what it plays, as the global player's controls set them: logged
        public void setMuted(bool muted)
        {
            Logger.Instance().WriteLog(LogLevels.logINFO, "Host player: " + (muted ? "muted" : "not muted"));
        }

        public void setVolume(int percent)
        {
            Logger.Instance().WriteLog(LogLevels.logINFO, "Host player: volume " + percent + "%");
        }

        // The content type of a video stream at the URL; null when there is none.
        private static string OpenStream(string url)
        {
            try
            {
                WebRequest request = WebRequest.Create(url);
                request.Timeout = 10000;
                using (WebResponse response = request.GetResponse())
                {
                    Logger.Instance().WriteLog(LogLevels.logINFO, "Host player: " + url + " answers " + response.ContentType);
                    return response.ContentType.StartsWith("video/") ? response.ContentType : null;
                }
            }
            catch (Exception ex)
            {
                Logger.Instance().WriteLog(LogLevels.logINFO, "Host player: " + url + " cannot be opened: " + ex.Message);
                return null;
            }
        }

        public bool PlayTV(string url, bool isFlash, string name, Int32Rect? cropRect)
        {
            bool playing = OpenStream(url) != null;
            Logger.Instance().WriteLog(LogLevels.logINFO, "Host player: " + name + (playing ? " plays" : " does not play") + (isFlash ? " (flash)" : "")
                + (cropRect.HasValue ? " cropped to " + cropRect.Value : ""));
            return playing;
        }

        public bool TestTV(string url)
        {
            if (!Uri.IsWellFormedUriString(url, UriKind.Absolute))
            {
                return false;
            }
            int test = Interlocked.Increment(ref testNumber);
            testFound = null;
            new Thread(() =>
            {
                string found = OpenStream(url);
                if (test == testNumber)
                {
                    testFound = found;
                }
            }) { IsBackground = true, Name = "HostTvPlayerTest" }.Start();
            return true;
        }

        public bool IsTestDone(out bool isWmv)
        {
            string found = testFound;
            isWmv = found != null && found.Contains("x-ms-");
            return found != null;
        }

        public void CancelTest()
        {
            Interlocked.Increment(ref testNumber);
            testFound = null;
        }
    }

    public class HostMusicTelevision
    {
        private readonly HostSettings settings;
        private readonly HostTvPlayer player = new HostTvPlayer();
        private ITormeraComponent component;
        private Thread loader;

        public HostMusicTelevision(HostSettings settings)
        {
            this.settings = settings;
        }

        // Called on the UI thread.
        public void Start(ITormeraInterfaces interfaces)
        {
            try
            {
                ConnectVolume();
            }
            catch (Exception ex) when (ex is TypeLoadException || ex is BadImageFormatException)
            {
                Logger.Instance().WriteLog(LogLevels.logERROR, "Host: the player gets no volume here, the global player's data model does not load: " + ex.Message);
            }
            var config = new HostMusicTelevisionConfig(settings);
            try
            {
                Directory.CreateDirectory(config.MusicTelevisionUserFolderPath);
                component = new MusicTelevisionTormeraComponent(config, player);
                component.initializeComponent(null);
                component.initializeBussinessLogic(interfaces, false);
            }
            catch (Exception ex)
            {
                Exception cause = ex;
                while (cause.InnerException != null)
                {
                    cause = cause.InnerException;
                }
                if (!(cause is TypeLoadException))
                {
                    throw;
                }
                component = null;
                Logger.Instance().WriteLog(LogLevels.logERROR, "Host: Music TV component not started: " + cause.Message + " (missing here: "
                    + string.Join(", ", MissingReferences(typeof(MusicTelevisionTormeraComponent).Assembly)) + ")");
                return;
            }
            loader = new Thread(component.getComponentThreadSafeOperations().InitOrUpdateComponentDataOnMyThread) { IsBackground = true, Name = "MusicTelevisionLoader" };
            loader.Start();
            Logger.Instance().WriteLog(LogLevels.logINFO, "Host: Music TV component started");
        }

        // The global player's volume and mute start as the settings give them and reach the player from then on.
        // A method of its own: the global player's data model needs WPF, which fails it (mono: a type or field that
        // does not load).
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ConnectVolume()
        {
            GlobalPlayerControlsDataModel.Instance.InitializeVolume(int.Parse(settings["PlayerVolume"]), settings["PlayerMuted"] == "true");
            GlobalPlayerControlsDataModel.Instance.addVolumeControlListener(player);
        }

        // The assemblies the library was built against that do not exist here (WPF under mono).
        private static string[] MissingReferences(Assembly library)
        {
            return library.GetReferencedAssemblies().Where(name =>
            {
                try
                {
                    Assembly.Load(name);
                    return false;
                }
                catch (IOException)
                {
                    return true;
                }
            }).Select(name => name.Name).ToArray();
        }

        public void Stop()
        {
            if (component != null)
            {
                // the loader hands its data to the UI thread: the host waits for it before it closes
                while (loader.IsAlive)
                {
                    HostApp.RunQueue();
                }
                HostApp.RunQueue();
                component.uninitializeComponent();
            }
        }
    }
}
