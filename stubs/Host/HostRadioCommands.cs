// Native host stand-in: the radio tab's recording buttons, given as lines on standard input (the tab's view is
// not part of the library). Stations are stream ids of the current list, else looked up on the view server.
//   record <id>...        record and cut the stations (the record button over a selection)
//   continuous <id>...    record the stations continuously
//   stop <id>...          stop a station's recording (its stop button)
//   play <id> | stopplay  listen to a station / stop listening
//   mass                  the mass-recording button: start, or stop as the stop-all dialog answers
//   timer <id> <in> <for> a recording-timer job starting in <in> minutes, <for> minutes long
//   missed                report the missed recording-timer jobs
//   wish on | wish off    wish hunting with the host's track observer
using System;
using System.Collections.Generic;
using System.Linq;
using BelsaTra.Utils;
using IxroVex.AutoRipContext;

namespace IxroVexHost
{
    public static class HostRadioCommands
    {
        private static HostWishObserver observer;

        // Called on the main thread. Kept apart from the commands, which need the station rows (WPF) to compile.
        public static void Run(HostApp app, string line)
        {
            if (app.Radio.Radio == null)
            {
                Logger.Instance().WriteLog(LogLevels.logINFO, "Host: no radio tab here for \"" + line + "\"");
                return;
            }
            try
            {
                Command(app, line);
            }
            catch (Exception ex) when (ex is IndexOutOfRangeException || ex is ArgumentOutOfRangeException || ex is FormatException)
            {
                Logger.Instance().WriteLog(LogLevels.logERROR, "Host: radio command \"" + line + "\" not understood");
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void Command(HostApp app, string line)
        {
            string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            RTBusinessLogic radio = app.Radio.Radio;
            List<RTListServerItem> rows = Rows(radio, words.Skip(1).Take(line.StartsWith("timer") ? 1 : words.Length).Select(word => int.TryParse(word, out int id) ? id : 0));
            Logger.Instance().WriteLog(LogLevels.logINFO, "Host: radio command \"" + line + "\" on " + rows.Count + " station(s)");
            switch (words.Length > 0 ? words[0] : string.Empty)
            {
                case "record":
                case "continuous":
                    ((RTDataModel)radio.DataModel).RipDataContext.SelectedItems = rows.Cast<object>().ToList();
                    radio.ListSelectionChanged();
                    radio.StartSelectedItems(words[0] == "continuous");
                    break;
                case "stop":
                    rows.ForEach(radio.UserStopRTItemRipping);
                    break;
                case "play":
                    rows.Take(1).ToList().ForEach(row => radio.StartRTItemPlay(row));
                    break;
                case "stopplay":
                    radio.StopRTItemPlay();
                    break;
                case "mass":
                    radio.OnStartStopRippingButton();
                    break;
                case "timer":
                    RecordingTimerJob job = RTRecordingTimerDataModel.CreateTempRecordingJob(rows[0]);
                    job.StartDate = DateTime.Now.AddMinutes(double.Parse(words[2]));
                    job.EndDate = job.StartDate.AddMinutes(double.Parse(words[3]));
                    radio.RecordingTimerBusinessLogic.AddRecordingJob(job);
                    break;
                case "missed":
                    radio.ShowFailedRecordingJobMessage();
                    break;
                case "wish":
                    if (observer != null)
                    {
                        observer.Stop();
                        observer = null;
                    }
                    if (words[1] == "on")
                    {
                        observer = new HostWishObserver(app.Interfaces.Settings, radio);
                        observer.Start();
                    }
                    break;
            }
        }

        private static List<RTListServerItem> Rows(RTBusinessLogic radio, IEnumerable<int> streamIds)
        {
            var rows = new List<RTListServerItem>();
            foreach (int streamId in streamIds.Where(id => id > 0))
            {
                RTListServerItem row = ((RTDataModel)radio.DataModel).RipDataContext.TheList.OfType<RTListServerItem>().FirstOrDefault(item => item.StreamId == streamId)
                    ?? radio.GetServerList(new List<KeyValuePair<int, int>> { new KeyValuePair<int, int>(streamId, -1) }, 1, false, false).FirstOrDefault();
                if (row != null)
                {
                    rows.Add(row);
                }
            }
            return rows;
        }
    }
}
