/*
 * Schedules recording jobs and drives each one through its status changes (scheduled, starting,
 * running, stopping, then stopped or failed). A one-second DispatcherTimer calls ParseJobList,
 * which starts jobs whose start time falls within one second of now and stops running jobs once
 * their end date has passed. RipperStopped is called back when a recording ends and settles the
 * job's final status and stop code. Scheduled jobs also register a wakeup time 90 seconds before
 * their start with the radio logic, and the whole list is persisted to and restored from an XML
 * file in the local app data folder.
 */
using ManagedInterfaces;
using BelsaTra.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Windows.Threading;

namespace IxroVex.AutoRipContext
{
    public class RTRecordingTimerBusinessLogic
    {
        protected static string _xmlFilename = "recordingtimer.xml";
        protected static string _version = "1.0";
        
        /// <summary>
        /// Lead time for waking the system: a job starting at 20:00:00 registers a wakeup at
        /// 19:58:30.
        /// </summary>
        protected static TimeSpan m_defaultWakeupSystem = new TimeSpan(0, 0, 90);
        /// <summary>
        /// Tolerance on each side of "now": a start time within one second of the current time
        /// counts as due, and a start one second or more in the past counts as expired.
        /// </summary>
        protected static TimeSpan s_defaultGapStartTime = new TimeSpan(0, 0, 1);

        protected bool bCOinitiated;
        protected IAutoRipConfig _autoCfg;
        protected DispatcherTimer _parseTimer;
        protected RTBusinessLogic _rtBusinessLogic;

        /// <summary>
        /// The timer starts at once, so the job list is checked every second from here on, even
        /// before LoadListFromXML fills it; ticks run on the dispatcher of the thread that creates
        /// this object.
        /// </summary>
        public RTRecordingTimerBusinessLogic(IAutoRipConfig cfg, RTBusinessLogic bs)
        {
            _rtBusinessLogic = bs;
            _autoCfg = cfg;
            RecordingTimerDataModel = new RTRecordingTimerDataModel();
            // timer to parse job list 
            _parseTimer = new DispatcherTimer();
            _parseTimer.Interval = new TimeSpan(0, 0, 1);
            _parseTimer.Tick += new EventHandler(OnParseTimer_Tick);
            _parseTimer.Start();
        }

        public RTRecordingTimerDataModel RecordingTimerDataModel { get; set; }

        #region Actions
        
        /// <summary>
        /// Add a job to recording timer
        /// receiving wake up notification for that job
        /// </summary>
        /// <param name="rc"></param>
        public void AddRecordingJob(RecordingTimerJob rc)
        {
            // Only scheduled jobs get a wakeup; jobs that are already finished or failed are only
            // added to the list.
            RecordingTimerDataModel.RecordingTimerList.Add(rc);
            if (rc.RecordingStatus == eRecordingTimerStatus.scheduled)
            {
                _rtBusinessLogic.ManagedRadioBussinessLogic.AddWakeupTime(GetWakeupSystemTime(rc.StartDate));
            }
        }

        /// <summary>
        /// Replaces the job through the data model only; the wakeup time registered for the old
        /// start date is left unchanged.
        /// </summary>
        public void UpdateRecordingJob(RecordingTimerJob rc, int index)
        {
            RecordingTimerDataModel.UpdateJob(rc, index);
        }

        /// <summary>
        /// Delete job from recording timer and remove wake up notification
        /// </summary>
        /// <param name="rc"></param>
        public void DeleteRecordingJob(RecordingTimerJob rc)
        {
            // Stops any recording in progress first, then removes the wakeup computed the same way
            // as in AddRecordingJob, so the removed time matches the one added for this start
            // date.
            _rtBusinessLogic.StopRecTimerJob(rc);
            _rtBusinessLogic.ManagedRadioBussinessLogic.RemoveWakeupTime(GetWakeupSystemTime(rc.StartDate));
            RecordingTimerDataModel.RecordingTimerList.Remove(rc);
        }

        /// <summary>
        /// Delete jobs from recordiong timer and remove wake up notifications
        /// </summary>
        /// <param name="lst"></param>
        public void DeleteRecordingJobList(List<RecordingTimerJob> lst)
        {
            foreach (RecordingTimerJob job in lst)
            {
                DeleteRecordingJob(job);
            }
        }

        /// <summary>
        /// Appends the stored jobs to the current list without clearing it. Any exception,
        /// including a missing or unreadable file, is logged, and loading stops there; jobs added
        /// before the failure stay in the list.
        /// </summary>
        public void LoadListFromXML()
        {
            String filename = _autoCfg.getAutoRipLocalAppDataFolder() + _xmlFilename;
            XmlDocument doc = new XmlDocument();
            try
            {
                doc.Load(filename);
                String version = null;
                XmlNode node = doc.SelectSingleNode("//joblist");
                if (node != null && node.Attributes != null && node.Attributes.Count > 0)
                {
                    // A joblist element that has attributes but no version attribute makes this
                    // throw, and the catch below then ends the load.
                    version = node.Attributes["version"].Value;
                }
                XmlNodeList jobList = doc.SelectNodes("//joblist//job");
                foreach (XmlNode jobNode in jobList)
                {
                    RecordingTimerJob job = new RecordingTimerJob();
                    job.FromXml(jobNode, version);
                    // A scheduled job whose start has already passed cannot be recorded any more,
                    // so it is marked failed and flagged so that the missed job can be shown.
                    if (job.RecordingStatus == eRecordingTimerStatus.scheduled && CheckIfExpired(job))
                    {
                        job.RecordingStatus = eRecordingTimerStatus.failed;
                        job.StopCode = eRecordingTimerStopCode.time_expired;
                        job.ShowMissedJob = true;
                    }
                    // No recording can still be in progress after a reload, so jobs saved
                    // mid-recording are closed as stopped with an unknown stop code.
                    if (eRecordingTimerStatus.starting == job.RecordingStatus ||
                        eRecordingTimerStatus.running == job.RecordingStatus ||
                        eRecordingTimerStatus.stopping == job.RecordingStatus)
                    {
                        job.RecordingStatus = eRecordingTimerStatus.stopped;
                        job.StopCode = eRecordingTimerStopCode.unknown;
                    }
                    // Goes through AddRecordingJob so that jobs still scheduled get their wakeup
                    // times registered again.
                    AddRecordingJob(job);
                }
            }
            catch (Exception e)
            {
                Logger.Instance().WriteLog(LogLevels.LOG_ERROR, e.Message);
            }
        }

        /// <summary>
        /// Each job writes its own element into the joblist node, which then becomes the document
        /// root, tagged with the current format version that LoadListFromXML passes back to
        /// FromXml. A save failure is only logged.
        /// </summary>
        public void SaveListToXML()
        {
            XmlDocument doc = new XmlDocument();
            XmlElement jobListNode = doc.CreateElement("joblist");
            jobListNode.SetAttribute("version", _version);
            foreach (RecordingTimerJob item in RecordingTimerDataModel.RecordingTimerList)
            {
                item.ToXml(ref doc, ref jobListNode);
            }
            doc.AppendChild(jobListNode);
            try
            {
                String filename = _autoCfg.getAutoRipLocalAppDataFolder() + _xmlFilename;
                doc.Save(filename);
            }
            catch (Exception e)
            {
                Logger.Instance().WriteLog(LogLevels.LOG_ERROR, String.Format("Failed to save recording_file, exception {0}", e.Message));
            }
        }

        /// <summary>
        /// Asks for server entries for every job's stream (the second value of each pair is always
        /// -1) and attaches each returned entry to every job with that stream ID. If the server
        /// list is null, existing ServerItm values stay as they are.
        /// </summary>
        public void LoadStationsName()
        {
            List<KeyValuePair<int, int>> pairList = new List<KeyValuePair<int, int>>();
            foreach (var job in RecordingTimerDataModel.RecordingTimerList)
            {
                pairList.Add(new KeyValuePair<int, int>(job.StreamID, -1));
            }
            List<RTListServerItem> lstServerItm = this._rtBusinessLogic.GetServerList(pairList, -1, false, false);
            if (lstServerItm != null)
            {
                foreach (var srv in lstServerItm)
                {
                    var lst = from itm in RecordingTimerDataModel.RecordingTimerList 
                              where itm.StreamID == srv.StreamId
                              select itm;
                    lst.ToList().ForEach(delegate(RecordingTimerJob k) 
                    {
                        k.ServerItm = srv;
                    });
                }
            }
        }

        /// <summary>
        /// True if any scheduled job starts between now and 24 hours from now, both ends included.
        /// </summary>
        public bool HasJobsWithinNextTime()
        {
            TimeSpan timeSpan = new TimeSpan(1, 0, 0, 0);
            DateTime now = DateTime.Now;
            foreach (RecordingTimerJob job in RecordingTimerDataModel.RecordingTimerList)
            {
                if (job.RecordingStatus == eRecordingTimerStatus.scheduled
                    & (job.StartDate >= now) &
                     (job.StartDate <= now + timeSpan))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Find recording job for streamID or null if not found
        /// </summary>
        /// <param name="streamID"></param>
        /// <returns></returns>
        public RecordingTimerJob FindRecordingJob(int streamID, eRecordingTimerStatus state)
        {
            // Returns the first match in list order, so if several jobs share a stream and state,
            // the earliest added one wins.
            return (from itm in RecordingTimerDataModel.RecordingTimerList
                    where itm.StreamID == streamID && itm.RecordingStatus == state
                    select itm).FirstOrDefault();    
        }

        public static DateTime GetWakeupSystemTime(DateTime dtStart)
        {
            return dtStart - m_defaultWakeupSystem;
        }
        #endregion Actions

        #region Internal Logic

        /// <summary>
        /// Checks if job has expired, only goes to expired state when timer is not in range of start can not start time
        /// </summary>
        /// <param name="job"></param>
        /// <returns></returns>
        protected bool CheckIfExpired(RecordingTimerJob job)
        {
            bool expired = false;
            DateTime end = DateTime.Now + s_defaultGapStartTime;
            DateTime start = DateTime.Now - s_defaultGapStartTime;
            if ((start >= job.StartDate)
                && (job.RecordingStatus == eRecordingTimerStatus.scheduled))
            {
                expired = true;
            }
            return expired;
        }       
       
        protected void OnParseTimer_Tick(object sender, EventArgs e)
        {   
            ParseJobList();
        }

        /// <summary>
        /// The expiry check comes first, so a scheduled job has to be picked up while its start
        /// lies within one second of now; the one-second tick keeps the window covered. A job
        /// inside the window is not checked against its end date.
        /// </summary>
        protected void ParseJobList()
        {
            DateTime now = DateTime.Now;
            DateTime start = now - s_defaultGapStartTime;
            DateTime end = now + s_defaultGapStartTime;

            foreach (RecordingTimerJob job in RecordingTimerDataModel.RecordingTimerList)
            {
                if (CheckIfExpired(job))
                {
                    job.RecordingStatus = eRecordingTimerStatus.failed;
                    job.StopCode = eRecordingTimerStopCode.time_expired;
                    continue;
                }       

                if (start <= job.StartDate && end >= job.StartDate)
                {
                    if (job.RecordingStatus == eRecordingTimerStatus.scheduled)
                    {
                        // A due job that meets a critical operation is not postponed; it fails
                        // with the critical_op stop code.
                        if (!_rtBusinessLogic.CriticalOperationState)
                        {
                            job.RecordingStatus = eRecordingTimerStatus.starting;
                             _rtBusinessLogic.StartRecTimerJob(job);
                        }
                        else
                        {
                            job.RecordingStatus = eRecordingTimerStatus.failed;
                            job.StopCode = eRecordingTimerStopCode.critical_op;
                        };
                    }
                }
                else
                {
                    // Stopping is only requested here; RipperStopped later turns a stopping job
                    // into stopped or failed.
                    if (now >= job.EndDate)
                    {
                        if (job.RecordingStatus == eRecordingTimerStatus.running ||
                            job.RecordingStatus == eRecordingTimerStatus.starting)
                        {
                            job.RecordingStatus = eRecordingTimerStatus.stopping;
                            _rtBusinessLogic.StopRecTimerJob(job);
                        }
                    }
                }
            }
        }       

        /// <summary>
        /// Called back when a recording for a stream ends. A job that was still running ended
        /// unexpectedly, so the recorder's stop code is mapped to a job stop code. A job already
        /// stopping ended because its end date passed and is recorded as finished. Either way, a
        /// job without a TrackId is marked failed.
        /// </summary>
        public void RipperStopped(int streamId, int stopCode)
        {
            RecordingTimerJob job = FindRecordingJob(streamId, eRecordingTimerStatus.running);
            if (job != null)
            {
                if (string.IsNullOrEmpty(job.TrackId))
                {
                    job.RecordingStatus = eRecordingTimerStatus.failed;
                }
                else
                {
                    job.RecordingStatus = eRecordingTimerStatus.stopped;
                    if ((int)AutoRip.eRecorderStopCodes.bad_connection == stopCode) job.StopCode = eRecordingTimerStopCode.connect_error;
                    else if ((int)AutoRip.eRecorderStopCodes.stop_on_user_impulse == stopCode) job.StopCode = eRecordingTimerStopCode.cancelled;
                    else job.StopCode = eRecordingTimerStopCode.unknown;
                }
            }
            else
            {
                job = FindRecordingJob(streamId, eRecordingTimerStatus.stopping);
                if (job != null)
                {
                    if (string.IsNullOrEmpty(job.TrackId))
                    {
                        job.RecordingStatus = eRecordingTimerStatus.failed;
                    }
                    else
                    {
                        job.RecordingStatus = eRecordingTimerStatus.stopped;
                        job.StopCode = eRecordingTimerStopCode.finished;
                    }
                }
            }
            // StopDate is set for whichever job was found; if none was running or stopping for
            // this stream, nothing changes.
            if (job != null)
            {
                job.StopDate = DateTime.Now;
            }
        }

        #endregion Internal Logic
    }
}
