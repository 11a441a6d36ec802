// Native host stand-in: the host's ripper (IRipManagerWrapper, one IRippingWrapper per job). A job reads its
// station's stream URL over HTTP with ICY metadata, counts the bytes it received and writes what it records into
// the recording folder: a file per whole track (cut recording), or one file from the start (continuous manual
// recording, recording-timer jobs). It reports to the radio controller as the host does: started, track names,
// the track id of a recording, track done (a whole track was recorded) and stopped with the stop code it was
// given, or bad_connection when the stream failed. It reports each job's connection state as the native radio engine
// does (RTBusinessLogic.UpdateServerStatus): connecting, running once the stream answers, idle when stopped, and
// the lost connection when the stream failed.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using AutoRip;
using BelsaTra.Utils;
using IxroVex.AutoRipContext;

namespace IxroVexHost
{
    public class HostRipper : IRipManagerWrapper
    {
        public HostRipper(string folder)
        {
            Folder = folder;
            Directory.CreateDirectory(folder);
        }

        public string Folder { get; private set; }

        public event Action<int> Started;
        // stream id, track name, file of the recording (null when not recording)
        public event Action<int, string, string> TrackStarted;
        public event Action<int> TrackDone;
        public event Action<int, int> Stopped;
        // stream id, connection state (the host's codes of UpdateServerStatus)
        public event Action<int, int> StatusChanged;

        // the host's connection states (RTBusinessLogic.UpdateServerStatus)
        internal const int Connecting = 2;
        internal const int Running = (int)eServerStatus.SERVER_DATAFEED;
        internal const int Idle = (int)eServerStatus.SERVER_IDLE;
        internal const int ConnectionLost = (int)eServerStatus.SERVER_CONNECTION_LOST;

        // Hands the ripper to the radio controller and its reports back to it.
        public void Attach(RTBusinessLogic radio)
        {
            Started += radio.OnRipperStarted;
            TrackStarted += (streamId, trackName, file) =>
            {
                radio.UpdateTrackName(streamId, trackName, eTracknameFlag.TYPE_KNOWN);
                if (file != null)
                {
                    radio.SetTrackId(streamId, file);
                }
            };
            TrackDone += radio.OnTrackDone;
            Stopped += radio.OnRipperStopped;
            StatusChanged += radio.UpdateServerStatus;
            radio.SetRipManagerWrapper(this);
        }

        public IRippingWrapper CreateRippingWrapper(IRTListServerItem item)
        {
            return new HostRippingJob(this, item, ((RTListServerItem)item).StreamUrl);
        }

        internal void OnStarted(int streamId)
        {
            Started?.Invoke(streamId);
        }

        internal void OnTrackStarted(int streamId, string trackName, string file)
        {
            TrackStarted?.Invoke(streamId, trackName, file);
        }

        internal void OnTrackDone(int streamId)
        {
            TrackDone?.Invoke(streamId);
        }

        internal void OnStatusChanged(int streamId, int status)
        {
            StatusChanged?.Invoke(streamId, status);
        }

        internal void OnStopped(int streamId, int stopCode)
        {
            Stopped?.Invoke(streamId, stopCode);
        }
    }

    public class HostRippingJob : IRippingWrapper
    {
        private enum Mode { PlayOnly, Manual, WishHunting, RecordingTimer, Automatic }

        private readonly HostRipper ripper;
        private readonly string url;
        private volatile Mode mode;
        private volatile bool continuous;
        private volatile bool justStarted = true;
        private volatile bool validTrack;
        private string wishedTrack;
        private long downloaded;
        private int stopCode = -1;
        private HttpWebRequest request;
        private FileStream file;

        public HostRippingJob(HostRipper ripper, IRTListServerItem item, string url)
        {
            this.ripper = ripper;
            this.url = url;
            ServerItem = item;
        }

        public IRTListServerItem ServerItem { get; private set; }
        public bool JustStarted { get { return justStarted; } }
        public long DownloadedLastRefresh { get { return Interlocked.Exchange(ref downloaded, 0); } }
        public bool IsAutomatic { get { return mode == Mode.Automatic; } }
        public bool IsManual { get { return mode == Mode.Manual; } }
        public bool IsWishHunting { get { return mode == Mode.WishHunting; } }
        public bool IsRecordingTimer { get { return mode == Mode.RecordingTimer; } }
        public bool HasValidTrack { get { return validTrack; } }
        // the file being written, null while nothing is
        private string FileName { get; set; }

        public void StartManual(bool continuous)
        {
            SetManual(continuous);
            Begin();
        }

        public void StartWishHunting(string wishedTrack)
        {
            this.wishedTrack = wishedTrack;
            Switch(Mode.WishHunting, false);
            Begin();
        }

        public void StartRecordingTimer()
        {
            SetRecordingTimer();
            Begin();
        }

        public void StartAutomatic()
        {
            Switch(Mode.Automatic, false);
            Begin();
        }

        public void StartPlayOnly()
        {
            SetPlay(true);
            Begin();
        }

        public void SetManual(bool continuous)
        {
            Switch(Mode.Manual, continuous);
        }

        public void SetRecordingTimer()
        {
            Switch(Mode.RecordingTimer, true);
        }

        public void SwitchPlayOnly()
        {
            Switch(Mode.PlayOnly, false);
        }

        public void SetPlay(bool play)
        {
            Logger.Instance().WriteLog(LogLevels.logINFO, "Host ripper: stream " + ServerItem.StreamId + " audio " + (play ? "on" : "off"));
        }

        public void Stop(int stopCode)
        {
            Interlocked.CompareExchange(ref this.stopCode, stopCode, -1);
            HttpWebRequest running = request;
            if (running != null)
            {
                running.Abort();
            }
        }

        // A continuous recording writes one file from now on; a cut recording starts with the next whole track.
        private void Switch(Mode newMode, bool newContinuous)
        {
            lock (this)
            {
                if (newMode == Mode.PlayOnly || newContinuous != continuous)
                {
                    Close(!continuous);
                }
                if (newMode == Mode.PlayOnly)
                {
                    validTrack = false;
                }
                mode = newMode;
                continuous = newContinuous;
                if (newMode != Mode.PlayOnly && continuous && file == null)
                {
                    Open(DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss"));
                }
            }
        }

        private void Begin()
        {
            request = (HttpWebRequest)WebRequest.Create(url);
            request.Headers["Icy-MetaData"] = "1";
            // a connection of its own: the streams do not queue behind the proxy's connection limit
            request.ConnectionGroupName = "ripper " + ServerItem.StreamId;
            new Thread(Run) { IsBackground = true, Name = "Ripper " + ServerItem.StreamId }.Start();
        }

        private void Run()
        {
            try
            {
                ripper.OnStatusChanged(ServerItem.StreamId, HostRipper.Connecting);
                using (WebResponse response = request.GetResponse())
                using (Stream stream = response.GetResponseStream())
                {
                    ripper.OnStatusChanged(ServerItem.StreamId, HostRipper.Running);
                    ripper.OnStarted(ServerItem.StreamId);
                    int metaInt = int.Parse(response.Headers["icy-metaint"] ?? "0");
                    byte[] audio = new byte[metaInt > 0 ? metaInt : 8192];
                    string title = null;
                    while (Volatile.Read(ref stopCode) < 0)
                    {
                        Read(stream, audio, audio.Length);
                        justStarted = false;
                        Write(audio);
                        if (metaInt > 0)
                        {
                            string next = ReadTitle(stream, title);
                            if (next != title)
                            {
                                if (title != null)
                                {
                                    NextTrack(title, next);
                                }
                                else if (mode == Mode.WishHunting && IsWished(next))
                                {
                                    // the observer saw the wished track begin: it is recorded whole
                                    lock (this)
                                    {
                                        validTrack = true;
                                        Open(next);
                                    }
                                }
                                title = next;
                                ripper.OnTrackStarted(ServerItem.StreamId, title, FileName);
                            }
                        }
                    }
                }
            }
            catch (Exception ex) when (ex is WebException || ex is IOException || ex is ObjectDisposedException)
            {
                Logger.Instance().WriteLog(LogLevels.logINFO, "Host ripper: stream " + ServerItem.StreamId + " ended: " + ex.Message);
            }
            lock (this)
            {
                Close(!continuous);
            }
            // not stopped by the manager: the stream failed or ended
            bool failed = Interlocked.CompareExchange(ref stopCode, (int)eRecorderStopCodes.bad_connection, -1) < 0;
            ripper.OnStatusChanged(ServerItem.StreamId, failed ? HostRipper.ConnectionLost : HostRipper.Idle);
            ripper.OnStopped(ServerItem.StreamId, stopCode);
        }

        // The track before has ended: it was recorded whole if it was recorded from its start.
        private void NextTrack(string ended, string next)
        {
            bool done;
            lock (this)
            {
                done = validTrack;
                validTrack = mode != Mode.PlayOnly;
                if (!continuous)
                {
                    Close(!done);
                    if (validTrack)
                    {
                        Open(next);
                    }
                }
            }
            if (done)
            {
                ripper.OnTrackDone(ServerItem.StreamId);
            }
            if (mode == Mode.WishHunting && IsWished(ended))
            {
                Stop((int)eRecorderStopCodes.task_done);
            }
        }

        private bool IsWished(string track)
        {
            return string.IsNullOrEmpty(wishedTrack) || track.IndexOf(wishedTrack, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        // The metadata block after the audio: the title it names, else the title before.
        internal static string ReadTitle(Stream stream, string title)
        {
            byte[] meta = new byte[16 * Read(stream, new byte[1], 1)[0]];
            string text = Encoding.UTF8.GetString(Read(stream, meta, meta.Length));
            int at = text.IndexOf("StreamTitle='", StringComparison.Ordinal);
            return at < 0 ? title : text.Substring(at + 13, text.IndexOf("';", at, StringComparison.Ordinal) - at - 13);
        }

        internal static byte[] Read(Stream stream, byte[] buffer, int count)
        {
            for (int read = 0, n; read < count; read += n)
            {
                if ((n = stream.Read(buffer, read, count - read)) <= 0)
                {
                    throw new IOException("the stream has ended");
                }
            }
            return buffer;
        }

        private void Write(byte[] audio)
        {
            Interlocked.Add(ref downloaded, audio.Length);
            lock (this)
            {
                if (file != null)
                {
                    file.Write(audio, 0, audio.Length);
                }
            }
        }

        private void Open(string name)
        {
            string safe = new string(name.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c).ToArray());
            string extension = ServerItem.StreamType == eStreamType.ICY_AAC ? ".aac" : ServerItem.StreamType == eStreamType.wma || ServerItem.StreamType == eStreamType.wmastandalone ? ".wma" : ".mp3";
            FileName = Path.Combine(ripper.Folder, ServerItem.StreamId + " " + safe + extension);
            file = new FileStream(FileName, FileMode.Create, FileAccess.Write);
        }

        // An unfinished cut track is dropped.
        private void Close(bool drop)
        {
            if (file != null)
            {
                file.Dispose();
                file = null;
                if (drop)
                {
                    File.Delete(FileName);
                }
                FileName = null;
            }
        }
    }
}
