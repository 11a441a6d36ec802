/*
 * Tracks, for each tab, whether it has running actions or any actions at all, and turns that into
 * two app-wide flags the UI binds to. Tabs report LED state changes through
 * onTabActivityStatusChanged, which updates two sets while holding a monitor on this instance and
 * then recomputes IsAnyActionRunning and IsStopAllEnabled. A change of IsStopAllEnabled also
 * switches sleep prevention and queues the registered stop-all callbacks on the UI dispatcher. The
 * static constructor creates the single shared instance.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using ManagedInterfaces;
using System.Windows.Threading;
using BelsaTra.Utils;

namespace IxroVex
{
    public class AllActionsActivityStatesHandler : BindableObject
    {
        public static AllActionsActivityStatesHandler Instance { get; private set; }

        static AllActionsActivityStatesHandler()
        {
            Instance = new AllActionsActivityStatesHandler();
        }

        /// <summary>
        /// Holds tabs last reported as blinking or closed; when it empties, Stop All is disabled.
        /// </summary>
        private HashSet<ETabButtonsSelection> tabsWithAnyActions = new HashSet<ETabButtonsSelection>();
        /// <summary>
        /// Holds tabs last reported as blinking only; this set drives IsAnyActionRunning.
        /// </summary>
        private HashSet<ETabButtonsSelection> tabsWithRunningActions = new HashSet<ETabButtonsSelection>();
        /// <summary>
        /// The constructor fills this once with one entry per enum value, so getTabIconStates finds
        /// an entry for every defined tab.
        /// </summary>
        private Dictionary<ETabButtonsSelection, TabIconState> allTabIconStates = new Dictionary<ETabButtonsSelection, TabIconState>();
        private List<Action> stopAllStateActions = new List<Action>();
        private bool isStopAllEnabled;
        private bool isAnyActionRunning;

        private AllActionsActivityStatesHandler()
        {
            foreach (ETabButtonsSelection e in Enum.GetValues(typeof(ETabButtonsSelection)))
            {
                allTabIconStates.Add(e, new TabIconState(e));
            }
        }

        public ITabIconStates getTabIconStates(ETabButtonsSelection tabType)
        {
            return allTabIconStates[tabType];
        }

        /// <summary>
        /// Adding and removing both go through the UI dispatcher, so these edits and the loop in
        /// the IsStopAllEnabled setter all run on that one thread.
        /// </summary>
        public void registerStopAllStateAction(Action action)
        {
            UIDispatcher.BeginInvoke(delegate()
            {
                stopAllStateActions.Add(action);
            }
            );
        }

        public void unRegisterStopAllStateAction(Action action)
        {
            UIDispatcher.BeginInvoke(delegate()
            {
                stopAllStateActions.Remove(action);
            }
            );
        }

        public bool IsStopAllEnabled
        {
            get { return isStopAllEnabled; }
            set
            {
                // Returning early on an unchanged value means the log entry, notification, sleep
                // call and callbacks happen only on a real transition.
                if (isStopAllEnabled == value) return;
                isStopAllEnabled = value;
                Logger.Instance().WriteLog(LogLevels.logINFO, string.Format("AllActionsActivityStatesHandler : {0} StopAll button", value ? "enable" : "disable"));
                this.Notify("IsStopAllEnabled");
                PowerManagement.Instance.preventSleep(isStopAllEnabled, "AllActionsActivityStatesHandler");
                // The callbacks run later on the UI thread, outside the caller's monitor. No value
                // is passed to them, so they read IsStopAllEnabled themselves.
                UIDispatcher.Dispatcher.BeginInvoke(DispatcherPriority.Normal, ((Action)delegate
                {
                    foreach (Action a in stopAllStateActions)
                    {
                        a();
                    }
                }));
            }
        }

        public bool IsAnyActionRunning
        {
            get { return isAnyActionRunning; }
            private set
            {
                if (isAnyActionRunning != value)
                {
                    isAnyActionRunning = value;
                    this.Notify("IsAnyActionRunning");
                }
            }
        }

        /// <summary>
        /// Example: tab A blinks, so both sets hold A and both flags become true. A then closes, so
        /// the running set empties and IsAnyActionRunning turns false while Stop All stays enabled.
        /// A then goes off, so both flags are false. Any other state leaves the sets as they are,
        /// but the flags are still recomputed.
        /// </summary>
        public void onTabActivityStatusChanged(ETabButtonsSelection tabType, ELedState newState)
        {
            Monitor.Enter(this);
            switch (newState)
            {
                case ELedState.eLedBlinking:
                    tabsWithRunningActions.Add(tabType);
                    tabsWithAnyActions.Add(tabType);
                    break;
                case ELedState.eLedClosed:
                    tabsWithRunningActions.Remove(tabType);
                    tabsWithAnyActions.Add(tabType);
                    break;
                case ELedState.eLedOff:
                    tabsWithRunningActions.Remove(tabType);
                    tabsWithAnyActions.Remove(tabType);
                    break;
            }

            IsAnyActionRunning = tabsWithRunningActions.Count > 0;
            IsStopAllEnabled = tabsWithAnyActions.Count > 0;
            Monitor.Exit(this);
        }
    }
}
