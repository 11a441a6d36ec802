/*
 * Assigns numeric priorities to ripping jobs so that a new job can be compared against running
 * ones. The constructor fills a fixed table that maps job kinds to levels. Whole-number levels (1
 * to 5) mark the main job kind, and small fractions (0.5, 0.05, 0.005) are bonuses stacked on top.
 * GetStartLevelPriority scores a job about to start. GetRunningItemPriority scores a running job
 * from its wrapper's flags. GetWorstRunningItem uses both to pick the running stream with the
 * lowest score below the new job's level.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxroVex.AutoRipContext
{
    class RipPriorityManager
    {
        public static double MAXPRIO_LEVEL = 1000;

        public enum ePriorityType
        {
            manual=0,
            rectimer,
            wishhunting,
            automatic,
            play,
            user_triggerd,
            rec_mod,
            favorite_station,
            pinbar,
            none
        }

        /// <summary>
        /// One table entry pairing a job kind with its numeric level and a top-priority flag.
        /// </summary>
        protected class Priority
        {
            public double _dLevel;
            public ePriorityType _type;

            public bool _isTopPrio;

            public Priority()
            {
                _dLevel = 0;
                _type = ePriorityType.none;

                _isTopPrio = false;
            }

            public Priority(ePriorityType type, double dLevel, bool isTopPrio)
            {
                _dLevel = dLevel;
                _type = type;

                _isTopPrio = isTopPrio;
            }
        }

        protected List<Priority> _prioritiesList;

        public RipPriorityManager()
        {
            // Levels are chosen so the bonuses (0.5 + 0.05 + 0.005 at most) never lift a job past
            // the next whole-number kind; rectimer ranks highest at 5, automatic lowest at 1.
            _prioritiesList = new List<Priority>();

            _prioritiesList.Add(new Priority(ePriorityType.rectimer, 5, true));
            _prioritiesList.Add(new Priority(ePriorityType.play, 4, true));
            _prioritiesList.Add(new Priority(ePriorityType.manual, 3, true));
            _prioritiesList.Add(new Priority(ePriorityType.wishhunting, 2, true));
            _prioritiesList.Add(new Priority(ePriorityType.automatic, 1, true));

            _prioritiesList.Add(new Priority(ePriorityType.user_triggerd, 0.5, false));
            _prioritiesList.Add(new Priority(ePriorityType.rec_mod, 0.05, false));
            _prioritiesList.Add(new Priority(ePriorityType.favorite_station, 0.005, false));
        } 

        /// <summary>
        /// Looks up the first table entry of the given kind; kinds with no entry, such as pinbar or
        /// none, score 0.
        /// </summary>
        double GetPriorityLevel(ePriorityType type)
        {
            Priority prio = _prioritiesList.FirstOrDefault(itm => itm._type == type);
            if (prio != null)
            {
                return prio._dLevel;
            }

            return 0d;
        }

        /// <summary>
        /// Builds the score in fixed steps. The base comes from the first true flag in the order
        /// manual, recording timer, automatic, wish hunting, or 0 if none is set. A valid track
        /// adds 0.05. Listening then raises the total to at least 4 with Math.Max instead of
        /// adding. Favorite adds 0.005 and user-triggered adds 0.5 afterwards. Example: an
        /// automatic job that is being listened to, has a valid track and is a favorite gives
        /// max(4, 1.05) + 0.005 = 4.005.
        /// </summary>
        public double GetRunningItemPriority(AutoRip.IRippingWrapper srv, bool isUserTriggered)
        {
            double dPrio = 0d;

            // Manual is tested before the recording timer, so a job flagged both scores 3, not 5.
            if (srv.IsManual)
            {
                dPrio = GetPriorityLevel(ePriorityType.manual);
            }
            else if (srv.IsRecordingTimer)
            {
                dPrio = GetPriorityLevel(ePriorityType.rectimer);
            }
            else if (srv.IsAutomatic)
            {
                dPrio = GetPriorityLevel(ePriorityType.automatic);
            }
            else if (srv.IsWishHunting)
            {
                dPrio = GetPriorityLevel(ePriorityType.wishhunting);
            }

            if (srv.HasValidTrack)
            {
                dPrio += GetPriorityLevel(ePriorityType.rec_mod);
            }

            // Applied after the track bonus, so for a listened job scoring below 4 the 0.05 is
            // absorbed into the 4.
            if (srv.ServerItem.IsListening)
            {
                dPrio = Math.Max(GetPriorityLevel(ePriorityType.play), dPrio);
            }

            if (srv.ServerItem.IsFavorite)
            {
                dPrio += GetPriorityLevel(ePriorityType.favorite_station);
            }

            if (isUserTriggered)
            {
                dPrio += GetPriorityLevel(ePriorityType.user_triggerd);
            }

            return dPrio;
        }

        /// <summary>
        /// Scores a job that has not started yet: its kind plus the optional favorite (0.005) and
        /// user-triggered (0.5) bonuses; the valid-track and listening terms are not included.
        /// Example: wish hunting started by the user scores 2 + 0.5 = 2.5.
        /// </summary>
        public double GetStartLevelPriority(ePriorityType type, bool isFav, bool isUserTriggered)
        {
            return
                GetPriorityLevel(type)
                +(isFav ? GetPriorityLevel(ePriorityType.favorite_station):0d)
                + (isUserTriggered ? GetPriorityLevel(ePriorityType.user_triggerd) : 0d); 
        }

        /// <summary>
        /// Returns the StreamId of the lowest-scoring eligible running item whose score is strictly
        /// below startLevel, or -1 if none is. When onlyWma is set, only WMA and WMA Pro streams
        /// are considered. Items that have just started or are inactive are skipped. Example: with
        /// startLevel 2.5 and running items scoring 2 and 1.05, the 1.05 item is returned.
        /// </summary>
        public int GetWorstRunningItem(List<AutoRip.IRippingWrapper> listRunningItems, double startLevel, bool onlyWma)
        {
            int iId = -1;

            double dPriority;

            foreach (AutoRip.IRippingWrapper srv in listRunningItems)
            {
                if (onlyWma == false || srv.ServerItem.StreamType == AutoRip.eStreamType.stWMA || srv.ServerItem.StreamType == AutoRip.eStreamType.stWMAPRO)
                {
                    if (srv.JustStarted == false && srv.ServerItem.IsActive)
                    {
                        // Running items are scored without the user-triggered bonus.
                        dPriority = GetRunningItemPriority(srv, false);

                        if (dPriority < startLevel)
                        {
                            // startLevel is reused as the running minimum, so each later candidate
                            // must beat the best found so far; on equal scores the earlier item in
                            // the list wins.
                            startLevel = dPriority;
                            iId = srv.ServerItem.StreamId;
                        }
                    }
                }
            }

            return iId;
        }
    }
}
