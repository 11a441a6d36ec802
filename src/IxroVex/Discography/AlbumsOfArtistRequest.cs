/*
 * Fetches an artist's release groups over HTTP on a BackgroundWorker and passes the parsed list to
 * a completion handler supplied by the caller. GetAlbumsAsync cancels any running worker and then
 * starts a new one. That worker's DoWork appends the artist id to the request URL, downloads the
 * body through WebRequest and turns tab-separated rows into MusicReleaseGroup objects with
 * ParseResponse. A missing id, a failed download or rows without seven fields all produce an empty
 * list rather than an error. The private WorkCompleted handler and the caller's handler are both
 * attached to each worker, and the private one clears the worker field.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.IO;
using System.ComponentModel;
using BelsaTra.Utils;
using System.Text;
namespace IxroVex.Discography
{
    /// <summary>
    /// This class sends a request to the server to get the albums of an
    /// artist. The request runs asynchronously.
    /// </summary>
    public sealed class AlbumsOfArtistRequest
    {
        /// <summary>
        /// Column positions within one tab-separated row: Name is 1, UrlToCoverPicture 2,
        /// ReleaseYear 3 and ASIN 4, so columns 0 and 5 are never read.
        /// </summary>
        private enum ReleaseGroupAttribute
        {
            Name = 1,
            UrlToCoverPicture,
            ReleaseYear,
            ASIN,
            /// <summary>
            /// Skipping 5 makes the id come from the seventh column, which is why ParseResponse
            /// requires exactly seven fields.
            /// </summary>
            ReleaseId = 6
        }
    


        /// <summary>
        /// Base URL plus the query prefix; each request appends the artist id to it.
        /// </summary>
        private string requestUrl;
        /// <summary>
        /// The worker most recently started, used by Cancel; it is null before the first request
        /// and after the current worker completes.
        /// </summary>
        private BackgroundWorker worker;

        /// <summary>
        /// The caller's handler, attached to every new worker in GetAlbumsAsync.
        /// </summary>
        private event RunWorkerCompletedEventHandler workCompleted;



        /// <summary>
        /// Inits the request for the release group
        /// </summary>
        /// <param name="baseUrl"></param>
        /// <param name="workCompleted">
        /// the event handler function for the asynchron request. Must not be null</param>
        public AlbumsOfArtistRequest(string baseUrl, RunWorkerCompletedEventHandler workCompleted)
        {
            // This is plain concatenation, so baseUrl must already end with a separator; a base of
            // "X/" gives "X/release_groups_gid/?gid=".
            requestUrl = baseUrl + "release_groups_gid/?gid=";

            this.workCompleted = workCompleted;
            // The field is assigned before the check, but the throw means no instance is ever
            // returned with a null handler.
            if (this.workCompleted == null)
            {
                throw new ArgumentNullException("workCompleted");
            }
        }

        /// <summary>
        /// Runs on the worker thread, and its Result is what the completion handler receives.
        /// </summary>
        private void DoWork(object sender, DoWorkEventArgs eventArgs)
        {
            //Get the Id
            string artistId = eventArgs.Argument as string;
            
            // get response
            List<MusicReleaseGroup> releaseGroups = new List<MusicReleaseGroup>();
            // The same list instance is filled later by AddRange, so setting Result early lets the
            // early returns still deliver an empty list.
            eventArgs.Result = releaseGroups;

            // A null argument, or one that is not a string (the as cast yields null), ends with
            // the empty list and no request.
            if (String.IsNullOrEmpty(artistId))
            {
                return;
            }
            // Blocks until the download ends and yields an empty string on failure, which parses
            // to an empty list.
            String response = WebRequest(artistId);

            //Did User cancel?
            BackgroundWorker _worker = sender as BackgroundWorker;
            // Cancellation is only noticed after the download has finished. When Cancel is set,
            // the completion handler must check Cancelled before reading Result, because Result
            // throws in that case.
            if (_worker != null && _worker.CancellationPending == true)
            {
                eventArgs.Cancel = true;
                return;
            }

            // parse response
            releaseGroups.AddRange(ParseResponse(response));
        }


        /// <summary>
        /// Compares against sender so that a replaced, older worker finishing late does not clear
        /// the field that now holds the newer one.
        /// </summary>
        private void WorkCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            //Clean up
            if (this.worker == sender) this.worker = null;
        }


        /// <summary>
        /// An empty response splits into one empty row with a single field, so it is skipped and
        /// the result is empty.
        /// </summary>
        private List<MusicReleaseGroup> ParseResponse(String response)
        {
            List<MusicReleaseGroup> releaseGroupList = new List<MusicReleaseGroup>(10);
            string[] rows = response.Split('\n');

            foreach (string row in rows)
            {
                string[] attributes = row.Split('\t');

                // Rows with any other field count, such as a blank trailing line, are dropped
                // without notice.
                if (attributes.Length == 7)
                {
                    MusicReleaseGroup releaseGroup = new MusicReleaseGroup(
                        attributes[(int)ReleaseGroupAttribute.ReleaseId],
                        attributes[(int)ReleaseGroupAttribute.Name]);

                    releaseGroup.UrlToCoverPicture = attributes[(int)ReleaseGroupAttribute.UrlToCoverPicture];
                    string releaseYear = attributes[(int)ReleaseGroupAttribute.ReleaseYear];
                    if (!String.IsNullOrEmpty(releaseYear))
                    {
                        // ignore everything after the minus
                        string[] yearSplit = releaseYear.Split('-');
                        // "1999-05-12" becomes 1999. A non-numeric first part makes Int32.Parse
                        // throw, and the worker reports that exception through the Error of the
                        // completion args.
                        releaseGroup.ReleaseYear = Int32.Parse(yearSplit[0]);
                    }
                    releaseGroup.ASIN = attributes[(int)ReleaseGroupAttribute.ASIN];

                    releaseGroupList.Add(releaseGroup);
                }
            }

            return releaseGroupList;
        }


        /// <summary>
        /// Returns the response body, or an empty string after logging any exception. The id is
        /// appended without URL escaping.
        /// </summary>
        private string WebRequest(string artistId)
        {
            string content = string.Empty;
            //Build the request url
            StringBuilder requestUrlComplete = new StringBuilder(this.requestUrl);
            requestUrlComplete.Append(artistId);
            System.Net.WebRequest request = System.Net.WebRequest.Create(requestUrlComplete.ToString());
            HttpWebResponse response = null;
            StreamReader reader = null;

            try
            {
                response = request.GetResponse() as HttpWebResponse;
                reader = new StreamReader(response.GetResponseStream());
                content = reader.ReadToEnd();
            }
            catch (Exception e)
            {
                Logger.Instance().WriteLog(LogLevels.ERROR, e.Message);
            }
            finally
            {
                // Each object is checked for null because the exception may occur before the
                // response or the reader has been assigned.
                if (response != null)
                {
                    response.Close();
                }
                if (reader != null)
                {
                    reader.Close();
                }
            }

            return content;
        }


        /// <summary>
        /// Only requests cancellation; DoWork sees it after its download finishes, and the worker
        /// field is left set.
        /// </summary>
        public void Cancel()
        {
            if ((this.worker != null))
            {
                worker.CancelAsync();
            }
        }


        public void GetAlbumsAsync(string artistId)
        {
            // The previous worker is not stopped. It runs on and still raises the caller's
            // handler, so the caller can receive more than one completion.
            Cancel();

            //Init the backgroundworker
            this.worker = new BackgroundWorker();
            worker.DoWork += this.DoWork;
            worker.RunWorkerCompleted += this.WorkCompleted;
            worker.RunWorkerCompleted += this.workCompleted;
            // This must be set before RunWorkerAsync, because CancelAsync throws
            // InvalidOperationException on a worker that does not support cancellation.
            worker.WorkerSupportsCancellation = true;
            worker.RunWorkerAsync(artistId);
        }
    }
}
