/*
 * Holds one recording-timer job and round-trips it through XML attributes. ToXml writes every
 * property except ServerItm onto a new job element appended to the given list node, and FromXml
 * reads them back. StreamID, status and stop code keep their current values when their attribute
 * fails to parse, while an unreadable date becomes DateTime.MinValue. GetFailedJobText builds a
 * display line and reaches the station name only through StationName when a server item is set.
 */
using System;
using System.Xml;
using AutoRip;

namespace IxroVex.AutoRipContext
{
    /// <summary>
    /// One recording-timer job; saved as a job element of recordingtimer.xml.
    /// </summary>
    public class RecordingTimerJob
    {
        public int StreamID { get; set; }
        public IRTListServerItem ServerItm { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public DateTime StopDate { get; set; }
        public eRecordingTimerStatus RecordingStatus { get; set; }
        public eRecordingTimerStopCode StopCode { get; set; }
        public bool ShowMissedJob { get; set; }
        public string TrackId { get; set; }
        public string Comment { get; set; }

        /// <summary>
        /// Reads a job element written by ToXml. Only one format exists ("1.0"); a file without
        /// version attribute (version null) has the same format. Missing or bad values keep their defaults.
        /// </summary>
        public void FromXml(XmlNode jobNode, string version)
        {
            // The cast throws if jobNode is not an element, such as a text or comment node.
            XmlElement job = (XmlElement)jobNode;
            int streamId;
            // GetAttribute returns an empty string for a missing attribute, so TryParse fails and
            // StreamID keeps its current value.
            if (int.TryParse(job.GetAttribute("streamId"), out streamId))
            {
                StreamID = streamId;
            }
            // Unlike StreamID, a missing or malformed date does not keep the previous value;
            // ReadDate turns it into DateTime.MinValue.
            StartDate = ReadDate(job, "start");
            EndDate = ReadDate(job, "end");
            StopDate = ReadDate(job, "stop");

            eRecordingTimerStatus status;
            // Enum.TryParse accepts the member name written by ToXml, such as "running", and also
            // a numeric text such as "2"; the match is case-sensitive.
            if (Enum.TryParse(job.GetAttribute("status"), out status))
            {
                RecordingStatus = status;
            }
            eRecordingTimerStopCode stopCode;
            if (Enum.TryParse(job.GetAttribute("stopCode"), out stopCode))
            {
                StopCode = stopCode;
            }
            // Only the exact text "true" sets the flag; "True" or a missing attribute gives false.
            ShowMissedJob = job.GetAttribute("showMissed") == "true";
            // HasAttribute keeps a missing attribute as null, distinct from a present but empty
            // one, matching ToXml, which writes the attribute only when the value is not null.
            TrackId = job.HasAttribute("trackId") ? job.GetAttribute("trackId") : null;
            Comment = job.HasAttribute("comment") ? job.GetAttribute("comment") : null;
        }

        /// <summary>
        /// The ref parameters are never reassigned; the element is created from doc and appended at
        /// the end, so jobListNode has to belong to doc.
        /// </summary>
        public void ToXml(ref XmlDocument doc, ref XmlElement jobListNode)
        {
            XmlElement job = doc.CreateElement("job");
            job.SetAttribute("streamId", StreamID.ToString());
            // RoundtripKind keeps the DateTimeKind: a UTC time gets a trailing Z, a local time its
            // offset and an unspecified time neither, so ReadDate restores the same kind.
            job.SetAttribute("start", XmlConvert.ToString(StartDate, XmlDateTimeSerializationMode.RoundtripKind));
            job.SetAttribute("end", XmlConvert.ToString(EndDate, XmlDateTimeSerializationMode.RoundtripKind));
            job.SetAttribute("stop", XmlConvert.ToString(StopDate, XmlDateTimeSerializationMode.RoundtripKind));
            // Member names, not numbers, are stored, so renaming an enum member makes older files
            // keep the current value on read.
            job.SetAttribute("status", RecordingStatus.ToString());
            job.SetAttribute("stopCode", StopCode.ToString());
            job.SetAttribute("showMissed", ShowMissedJob ? "true" : "false");
            // A null value is left out instead of written, so FromXml can restore null through
            // HasAttribute.
            if (TrackId != null)
            {
                job.SetAttribute("trackId", TrackId);
            }
            if (Comment != null)
            {
                job.SetAttribute("comment", Comment);
            }
            jobListNode.AppendChild(job);
        }

        /// <summary>
        /// One line of the missed-jobs message: station, time span and comment.
        /// </summary>
        public string GetFailedJobText()
        {
            // Without a server item the station reads, for example, "Stream 42".
            string station = ServerItm != null ? StationName() : "Stream " + StreamID;
            // A job from 20:00 to 22:00 on one day shows only the end's short time; a job that
            // runs past midnight shows the end in the general "g" format with its date, both in
            // the current culture.
            string end = EndDate.Date == StartDate.Date ? EndDate.ToShortTimeString() : EndDate.ToString("g");
            string text = string.Format("{0}: {1:g} - {2}", station, StartDate, end);
            // The comment is appended in parentheses only when it is not empty.
            if (!string.IsNullOrEmpty(Comment))
            {
                text += " (" + Comment + ")";
            }
            return text;
        }

        // separate method: RTListItem needs WPF to load, so it is touched only when a row exists
        private string StationName()
        {
            // A server item that is not an RTListItem also falls back to the "Stream" label.
            RTListItem row = ServerItm as RTListItem;
            return row != null ? row.Name : "Stream " + StreamID;
        }

        private static DateTime ReadDate(XmlElement job, string name)
        {
            try
            {
                // A missing attribute gives empty text, which raises FormatException and so yields
                // MinValue; other exceptions propagate to FromXml's caller.
                return XmlConvert.ToDateTime(job.GetAttribute(name), XmlDateTimeSerializationMode.RoundtripKind);
            }
            catch (FormatException)
            {
                return DateTime.MinValue;
            }
        }
    }
}
