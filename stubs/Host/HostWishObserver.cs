// Native host stand-in: the host's track observer for wish hunting. It turns wish hunting on and reads the ICY
// titles of the streams in RadioObservedStreams; when a track of the wish list (RadioWishList, "Artist - Title"
// entries separated by |) starts on one of them, it hands the stream to the radio controller
// (StartRTItemRippingFromObserver), which asks the view server for the station of the stream and records it.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using BelsaTra.Utils;
using IxroVex.AutoRipContext;

namespace IxroVexHost
{
    public class HostWishObserver
    {
        private readonly RTBusinessLogic radio;
        private readonly string[] urls;
        private readonly string[] wishes;

        public HostWishObserver(HostSettings settings, RTBusinessLogic radio)
        {
            this.radio = radio;
            urls = settings["RadioObservedStreams"].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            wishes = settings["RadioWishList"].Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
        }

        public void Start()
        {
            radio.StartWishHunting();
            foreach (string url in urls)
            {
                var request = (HttpWebRequest)WebRequest.Create(url.Trim());
                request.Headers["Icy-MetaData"] = "1";
                request.ConnectionGroupName = "observer " + url;
                new Thread(() => Observe(request)) { IsBackground = true, Name = "Observer " + url }.Start();
            }
        }

        private void Observe(HttpWebRequest request)
        {
            try
            {
                using (WebResponse response = request.GetResponse())
                using (Stream stream = response.GetResponseStream())
                {
                    // a stream without metadata (no icy-metaint) cannot be observed
                    byte[] audio = new byte[int.Parse(response.Headers["icy-metaint"])];
                    string title = null;
                    while (true)
                    {
                        HostRippingJob.Read(stream, audio, audio.Length);
                        string next = HostRippingJob.ReadTitle(stream, title);
                        string wish = wishes.FirstOrDefault(w => string.Equals(w.Trim(), next, StringComparison.OrdinalIgnoreCase));
                        if (title != null && next != title && wish != null)
                        {
                            string[] track = next.Split(new[] { " - " }, 2, StringSplitOptions.None);
                            radio.StartRTItemRippingFromObserver(request.RequestUri.AbsoluteUri, -1, track[0], track.Length > 1 ? track[1] : string.Empty, wish.Trim());
                        }
                        title = next;
                    }
                }
            }
            catch (Exception ex) when (ex is WebException || ex is IOException || ex is ObjectDisposedException || ex is ArgumentNullException)
            {
                Logger.Instance().WriteLog(LogLevels.logINFO, "Host observer: " + request.RequestUri + " no longer observed: " + ex.Message);
            }
        }
    }
}
