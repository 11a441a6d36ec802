namespace SolneTor
{
    /// <summary>
    /// state of an item in the host's post-processing (download / record queue).
    /// The host's post-processing sets ActivityState and ProcessingState and carries out the requested actions.
    /// </summary>
    public class ManagedItemState
    {
        public enum Action
        {
            ContinueProcess,
            CancelDownload,
            Remove
        }

        public enum ActivityStateType
        {
            Idle,
            Waiting,
            Running,
            Failed
        }

        public delegate void ActionRequestedHandler(ManagedItemState item, Action action);

        /// <summary>
        /// raised by RequestAction; the post-processing that holds the item carries the action out
        /// </summary>
        public event ActionRequestedHandler ActionRequested;

        /// <summary>
        /// Each state owns its own notifier, so listeners added here hear only this item's changes.
        /// </summary>
        private ActivityNotifier notifier = new ActivityNotifier();
        private ActivityStateType activityState = ActivityStateType.Idle;
        private ProcessingStateType processingState = ProcessingStateType.notProcessing;

        public void AddActivityChangeListener(ActivityNotifier.IStateChangeListener listener)
        {
            notifier.AddListener(listener);
        }

        public void RequestAction(Action action)
        {
            // The delegate is copied first so that a handler removed on another thread between the
            // check and the call cannot leave it null.
            ActionRequestedHandler handler = ActionRequested;
            // With no subscriber the request is dropped silently and nothing carries the action
            // out.
            if (handler != null)
            {
                handler(this, action);
            }
        }

        public ActivityStateType ActivityState
        {
            get { return activityState; }
            set
            {
                // Listeners are told only on a real change, so setting the same state twice
                // notifies nothing.
                if (activityState != value)
                {
                    activityState = value;
                    notifier.NotifyActivityStateChanged();
                }
            }
        }

        public ProcessingStateType ProcessingState
        {
            get { return processingState; }
            set
            {
                if (processingState != value)
                {
                    processingState = value;
                    notifier.NotifyProcessingStateChanged();
                }
            }
        }

        /// <summary>
        /// the item is in the post-processing (waiting, running or failed)
        /// </summary>
        public bool IsProcessing
        {
            // Failed counts as processing too, so IsProcessing stays true until ActivityState is
            // set back to Idle.
            get { return activityState != ActivityStateType.Idle; }
        }

        public bool IsFailed
        {
            get { return activityState == ActivityStateType.Failed; }
        }

        /// <summary>
        /// the item is recorded and in the media library
        /// </summary>
        public bool IsInMO
        {
            // This depends only on processingState, so it can be true while the activity is
            // Running or Failed.
            get { return processingState == ProcessingStateType.recordedAndPrepared; }
        }

        public bool isRunning()
        {
            return activityState == ActivityStateType.Running;
        }
    }
}
