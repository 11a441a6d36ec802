/*
 * Keeps the list of recording timer jobs for a bindable list view, along with the job, server and
 * list index currently being worked on. It also supplies static helpers that build jobs and round
 * times to whole minutes. CreateTempRecordingJob gets its start from GetDefaultStartTime, which
 * uses GetCurrentDateTimeNoSec and RoundDateTime, and adds one hour of recording. UpdateJob writes
 * edits back by copying fields onto the existing list entry instead of replacing it.
 * FailedJobsMessage lists the jobs that expired without recording.
 */
using System;
using System.Collections.ObjectModel;
using ManagedInterfaces;

namespace IxroVex.AutoRipContext
{
	public class RTRecordingTimerDataModel : BindableObject
	{
		public RTRecordingTimerDataModel()
		{
			// The list exists from construction, so RecordingTimerList returns null only if a
			// caller assigns null.
			_recordingTimerList = new ObservableCollection<RecordingTimerJob>();
		}

		#region private members
		protected ObservableCollection<RecordingTimerJob> _recordingTimerList;
		#endregion

		#region public members
		public RecordingTimerJob CurrentRecordingTimerJob{get; set;}
		public RTListServerItem CurrentSelectedServer { get; set; }
		/// <summary>
		/// Plain storage with no change notification; nothing in this class reads it.
		/// </summary>
		public int SelectedListIndex{get; set;}

		public ObservableCollection<RecordingTimerJob> RecordingTimerList
		{
			get
			{
				return _recordingTimerList;
			}
			set
			{
				// Only a different collection instance raises this notification; adding or
				// removing items is reported by the ObservableCollection itself.
				if (value != _recordingTimerList)
				{
					_recordingTimerList = value;
					Notify("RecordingTimerList");
				}
			}
		}
		#endregion

		#region public methods
		public void UpdateJob(RecordingTimerJob rc, int index)
		{
			// The job at index is edited in place, so every other reference to it sees the new
			// values; an index outside the list throws ArgumentOutOfRangeException. Only Comment
			// and the two dates are copied, so status, stream, server and stop code stay as they
			// were.
			RecordingTimerJob cj = RecordingTimerList[index];
			cj.Comment = rc.Comment;
			cj.EndDate = rc.EndDate;
			cj.StartDate = rc.StartDate;

			// changing a member of the job does not propagate
			// the change to the ListView
			Notify("RecordingTimerList");
		}

		#endregion

		#region helpers

		public static RecordingTimerJob CreateTempRecordingJob(RTListServerItem srv)
		{
			RecordingTimerJob jb = new RecordingTimerJob();
			jb.ServerItm = srv;
			// srv must not be null, since its StreamId is read here; the new job starts in
			// scheduled status.
			jb.StreamID = srv.StreamId;

            jb.StartDate = RTRecordingTimerDataModel.GetDefaultStartTime();
            // Example: called at 14:53, the job runs from 16:00 to 17:00 with the one-hour default
            // duration.
            jb.EndDate = jb.StartDate + RTRecordingTimerDataModel._defaultRecDuration;

			jb.RecordingStatus = eRecordingTimerStatus.scheduled;

			return jb;
		}

		public static RecordingTimerJob MakeCopy(RecordingTimerJob rc)
		{
			// Copies field by field into a new job, so changing the copy's fields leaves rc as it
			// was.
			RecordingTimerJob jb = new RecordingTimerJob();
			jb.ServerItm = rc.ServerItm;
			jb.StreamID = rc.StreamID;
			jb.StartDate = rc.StartDate;
			jb.EndDate = rc.EndDate;
			jb.EndDate = rc.EndDate;
			jb.RecordingStatus = rc.RecordingStatus;
			jb.StopCode = rc.StopCode;
			jb.Comment = rc.Comment;
			jb.TrackId = rc.TrackId;
			return jb;
		}

		// returns DateTime without seconds
		public static DateTime GetCurrentDateTimeNoSec()
		{
			return RoundDateTime(DateTime.Now);
		}


		public static TimeSpan RoundTimeSpan(TimeSpan ts)
		{
			// Any leftover seconds round up to the next whole minute, and milliseconds are
			// dropped: 1:20:30 becomes 1:21:00. A result of 60 minutes is carried into the hours
			// by the TimeSpan constructor.
			if (ts.Seconds > 0)
			{
				return new TimeSpan(ts.Days, ts.Hours, ts.Minutes+ 1, 0);
			}
			return ts;
		}

		public static DateTime RoundDateTime(DateTime dt)
		{
			// Removes the seconds and milliseconds components, so 14:53:27.5 becomes 14:53:00.
			return dt.Subtract(new TimeSpan(0, 0, 0, dt.Second, dt.Millisecond));
		}

		public static DateTime GetDefaultStartTime()
		{
			DateTime curTm = RTRecordingTimerDataModel.GetCurrentDateTimeNoSec();
			DateTime SuggestedTM = curTm.AddHours(1);

			// Taking the current minutes off now plus one hour lands on the start of the next
			// hour: 14:20 gives 15:00.
			SuggestedTM = SuggestedTM.Subtract(new TimeSpan(0, curTm.Minute, curTm.Second));

			// A start less than ten minutes away moves one hour later. At 14:53 the next hour is
			// only 7 minutes ahead, so 16:00 is returned; at 14:50 it is exactly 10 minutes ahead,
			// so 15:00 is kept.
			if (SuggestedTM.Subtract(curTm).TotalMinutes >= 10)
				return SuggestedTM;

			SuggestedTM = SuggestedTM.AddHours(1);
			return SuggestedTM;
		}

		public static int RoundMinutes(TimeSpan ds)
		{
			int nMins = 0;
			double dt = ds.TotalSeconds;
			// The cast drops fractional seconds before rounding up to whole minutes: 90.7 s
			// becomes 90 s, which is 1 minute with 30 s left over, so 2; 120 s gives exactly 2.
			int rs = (int)dt % 60;
			int rmins = (int)dt / 60;
			if (rs > 0)
			{
				nMins = rmins + 1;
			}
			else
			{
				nMins = rmins;
			}

			return nMins;
		}


		/// <summary>
		/// Default recording length of one hour, added to the start by CreateTempRecordingJob.
		/// </summary>
		protected static TimeSpan _defaultRecDuration = new TimeSpan(0, 1, 0, 0);
		#endregion


        public string FailedJobsMessage()
        {
            string retVal = string.Empty;
            foreach (RecordingTimerJob rc in this.RecordingTimerList)
            {
                // A job is listed only if it is flagged to show, has failed, and stopped with
                // time_expired. Each listed job gets a tab-indented line starting with " - " and
                // ending with a newline; with no matches the result is an empty string.
                if (rc.ShowMissedJob && rc.RecordingStatus == eRecordingTimerStatus.failed && rc.StopCode == eRecordingTimerStopCode.time_expired)
                {
                    retVal += "\t - " + rc.GetFailedJobText() + "\n";
                }
            }
            return retVal;
        }

	}
}
