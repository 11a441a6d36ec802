/*
 * Looks up extra data for an artist and title pair (track number, album, cover URI, first release
 * date) from a web service in the background, batching requests and sharing results across
 * instances through a static cache. RetrieveTrackInfo returns a cached result at once or queues
 * the request with caller data and, if no worker is running, starts a BackgroundWorker on the
 * whole pending batch. The worker queries the service per track, parses a tab-separated reply,
 * caches completed tracks and reports each through the constructor's handler. On completion it
 * starts another batch if requests arrived meanwhile, otherwise clears the running flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;

namespace IxroVex.Utils {
  public class TrackInfoRetriever {
    /// <summary>
    /// Receives the completed track together with every user-data object queued for it.
    /// </summary>
    public delegate void TrackInfoCompleteEventHandler(TrackInfo trackInfo, IEnumerable userData);
    private TrackInfoCompleteEventHandler trackInfoCompletedEvent;

    private event TrackInfoCompleteEventHandler TrackInfoCompletedEvent {
      add { trackInfoCompletedEvent += value; }
      remove { trackInfoCompletedEvent -= value; }
    }

    /// <summary>
    /// The handler is mandatory because DoWork calls it on the worker thread for each completed
    /// track.
    /// </summary>
    public TrackInfoRetriever(TrackInfoCompleteEventHandler handler) {
      if (handler == null) {
        throw new ArgumentNullException("handler");
      }
      this.TrackInfoCompletedEvent += handler;
    }

    /// <summary>
    /// Identity is Artist plus TrackName, compared case-sensitively; this is the key in both
    /// dictionaries, and the other fields are filled once by Complete.
    /// </summary>
    public class TrackInfo : IEquatable<TrackInfo> {
      public TrackInfo(string artist, string trackName) {
        this.Artist = artist;
        this.TrackName = trackName;
        this.TrackNumber = 0;
        this.AlbumName = String.Empty;
        this.CoverUri = String.Empty;
        this.FirstReleaseDate = DateTime.MinValue;
      }

      /// <summary>
      /// A reply is accepted only when its track name matches the requested one ignoring case: for
      /// a request "Song", "SONG" is accepted and "Song (Live)" rejected with nothing changed. A
      /// second successful call throws.
      /// </summary>
      internal bool Complete(int trackNumber, string trackName, string albumName, string coverUri, DateTime firstReleaseDate) {
        if (isCompleted) {
          throw new InvalidOperationException("TrackInfo is already completed!");
        }
        if (!TrackName.Equals(trackName, StringComparison.InvariantCultureIgnoreCase)) {
          return false;
        }

        TrackNumber = trackNumber;
        AlbumName = albumName;
        CoverUri = coverUri;
        FirstReleaseDate = firstReleaseDate;
        isCompleted = true;
        return true;
      }

      public override int GetHashCode() {
        int hashCode = 0;
        hashCode = (hashCode * 397) ^ this.Artist.GetHashCode();
        hashCode = (hashCode * 397) ^ this.TrackName.GetHashCode();
        return hashCode;
      }

      #region IEquatable<TRackInfo> Members
      public bool Equals(TrackInfo other) {
        return other != null &&
               this.Artist.Equals(other.Artist) &&
               this.TrackName.Equals(other.TrackName);
      }
      #endregion

      public override bool Equals(object other) {
        return other is TrackInfo && this.Equals(other as TrackInfo);
      }

      public string TrackName { get; private set; }
      public int TrackNumber { get; private set; }
      public readonly string Artist;
      public string AlbumName { get; private set; }
      public string CoverUri { get; private set; }
      public DateTime FirstReleaseDate { get; private set; }

      private bool isCompleted = false;
    }

    /// <summary>
    /// Takes pendingTracks then cachedTracks. A repeated request for a queued track adds its user
    /// data to the existing set. When a worker is running the request waits for RunWorkerCompleted;
    /// otherwise the whole pending batch is taken and the worker is started outside the locks.
    /// </summary>
    public TrackInfo RetrieveTrackInfo(string artist, string trackName, object userData) {
      Dictionary<TrackInfo, HashSet<object>> tracksToRetrieve = null;
      lock (pendingTracks) lock (cachedTracks) {
        var trackInfo = new TrackInfo(artist, trackName);
        if (cachedTracks.ContainsKey(trackInfo)) {
          return cachedTracks[trackInfo];
        }
        if (pendingTracks.ContainsKey(trackInfo)) {
          pendingTracks[trackInfo].Add(userData);
        } else {
          pendingTracks[trackInfo] = new HashSet<object>(new object[] {userData});
        }
        if (isRunning) {
          return null;
        }
        isRunning = true;
        tracksToRetrieve = RetrievePendingTracks();
      }
      StartBackgroundWorker(tracksToRetrieve);
      return null;
    }

    /// <summary>
    /// Tracks whose request or parse fails are dropped without calling the handler; a completed
    /// track enters the cache only if no equal entry exists.
    /// </summary>
    private void DoWork(object sender, DoWorkEventArgs e) {
      Dictionary<TrackInfo, HashSet<object>> tracksToRetrieve = e.Argument as Dictionary<TrackInfo, HashSet<object>>;
      tracksToRetrieve.Keys.ToList().ForEach((TrackInfo trackInfo) => {
        IEnumerable userData = tracksToRetrieve[trackInfo];
        string response = RequestTrackInfo(trackInfo);
        if (ParseResponseAndCompleteTrackInfo(response, trackInfo)) {
          lock (cachedTracks) {
            if (!cachedTracks.ContainsKey(trackInfo)) {
              cachedTracks[trackInfo] = trackInfo;
            }
          }
          trackInfoCompletedEvent(trackInfo, userData);
        }
      });
    }

    /// <summary>
    /// Expects at least five tab-separated fields: number, name, album, cover URI, date; extra
    /// fields are ignored, an unparsable number becomes 0 and an unparsable date MinValue. An empty
    /// reply splits into one field and fails.
    /// </summary>
    private bool ParseResponseAndCompleteTrackInfo(String response, TrackInfo trackInfo) {
      String[] fields = response.Split('\t');
      if (fields.Count() >= 5) {
        int trackNumber = 0;
        try {
          trackNumber = Int32.Parse(fields[0]);
        } catch (Exception) { }
        string trackName = fields[1];
        string albumName = fields[2];
        String coverUri = fields[3];
        DateTime firstReleaseDate = DateTime.MinValue;
        try {
          firstReleaseDate = DateTime.Parse(fields[4]);
        } catch (Exception) { }
        return trackInfo.Complete(trackNumber, trackName, albumName, coverUri, firstReleaseDate);
      }
      return false;
    }
      
    /// <summary>
    /// Any failure returns an empty string, which parsing treats as no result; an error response is
    /// closed first.
    /// </summary>
    private String RequestTrackInfo(TrackInfo trackInfo) {
      try {
        UriBuilder uriBuilder = new UriBuilder("http://ws.trackinfo.example/trackinfo.php");
        uriBuilder.Query = QueryFrom(trackInfo);
        HttpWebRequest request = WebRequest.Create(uriBuilder.Uri.AbsoluteUri) as HttpWebRequest;
        request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
        using (var response = request.GetResponse())
        using (var stream = response.GetResponseStream())
        using (var reader = new StreamReader(stream, Encoding.UTF8)) {
          return reader.ReadToEnd();
        }
      } catch (WebException e) {
        if (e.Response != null) {
          e.Response.Close();
        }
      } catch (Exception) {}
      return String.Empty;
    }

    /// <summary>
    /// The collection from ParseQueryString URL-encodes values in ToString, so characters such as
    /// &amp; or spaces cannot break the query.
    /// </summary>
    private static String QueryFrom(TrackInfo trackInfo) {
      var nameValueCollection = HttpUtility.ParseQueryString(String.Empty);
      nameValueCollection.Add("artist", trackInfo.Artist);
      nameValueCollection.Add("title", trackInfo.TrackName);
      return nameValueCollection.ToString();
    }

    /// <summary>
    /// Runs after each batch. Because RetrieveTrackInfo tests isRunning under the same
    /// pendingTracks lock, a request arriving meanwhile is either taken into the next batch here or
    /// starts its own worker.
    /// </summary>
    private void RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
      Dictionary<TrackInfo, HashSet<object>> tracksToRetrieve = null;
      lock (pendingTracks) {
        if (pendingTracks.Count > 0) {
          tracksToRetrieve = RetrievePendingTracks();
        } else {
          isRunning = false;
          return;
        }
      }
      StartBackgroundWorker(tracksToRetrieve);
    }

    /// <summary>
    /// The caller must hold the pendingTracks lock; the queue is copied then emptied so later
    /// requests form a new batch.
    /// </summary>
    private Dictionary<TrackInfo, HashSet<object>> RetrievePendingTracks() {
      var tracksToRetrieve = new Dictionary<TrackInfo, HashSet<object>>(pendingTracks);
      pendingTracks.Clear();
      return tracksToRetrieve;
    }

    /// <summary>
    /// Each batch gets a fresh worker, with the batch passed to DoWork as its argument.
    /// </summary>
    private void StartBackgroundWorker(Dictionary<TrackInfo, HashSet<object>> tracksToRetrieve) {
      worker = new BackgroundWorker();
      worker.DoWork += new DoWorkEventHandler(this.DoWork);
      worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.RunWorkerCompleted);
      worker.RunWorkerAsync(tracksToRetrieve);
    }

    /// <summary>
    /// Maps a lookup key to the completed instance, so a new TrackInfo built from the same artist
    /// and title finds the filled one.
    /// </summary>
    private static Dictionary<TrackInfo, TrackInfo> cachedTracks = new Dictionary<TrackInfo, TrackInfo>();
    private Dictionary<TrackInfo, HashSet<object>> pendingTracks = new Dictionary<TrackInfo, HashSet<object>>();
    private bool isRunning = false;
    private BackgroundWorker worker = new BackgroundWorker();
  }
}
