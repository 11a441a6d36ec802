/*
 * View models for copy progress. MoCopyOpProgressViewModel holds one operation's position and
 * maximum, plus a percentage recomputed and notified whenever either of them changes.
 * MoCopyProgressViewModel combines a fixed import and a fixed export progress with visibility and
 * status flags, each of which notifies when its value changes.
 */
using ManagedInterfaces;
using System.Windows;
using System;

namespace MOP
{
    public class MoCopyOpProgressViewModel : BindableObject
    {
        protected bool isVisible = false;
        public bool IsVisible
        {
            get
            {
                return isVisible;
            }
            set
            {
                SetAndNotify(ref isVisible, value, () => IsVisible);
            }
        }

        private double pos = 0;
        public double Pos
        {
            get
            {
                return pos;
            }
            set
            {
                // Pos itself raises no notification; only PosPercent is notified, through
                // updatePosPercent.
                pos = value;
                updatePosPercent();
            }
        }

        private double posPercent = 0;
        public double PosPercent
        {
            get
            {
                return posPercent;
            }
        }

        /// <summary>
        /// pos 25 with max 200 gives 12.5. A max of zero or less gives 0 instead of dividing by it.
        /// The result is not clamped, so pos 300 with max 200 gives 150.
        /// </summary>
        private void updatePosPercent()
        {
            if (max > 0)
            {
                this.posPercent = this.pos / this.max * 100;
            }
            else
            {
                this.posPercent = 0;
            }
            Notify(() => PosPercent);
        }

        private double max = 0;
        public double Max
        {
            get
            {
                return max;
            }
            set
            {
                // Changing the maximum rescales the same position, so the percentage is recomputed
                // here as well.
                max = value;
                updatePosPercent();
            }
        }

        /// <summary>
        /// A fixed 100 that a progress bar can bind to as its maximum next to PosPercent.
        /// </summary>
        private double maxPercent = 100;
        public double MaxPercent
        {
            get
            {
                return maxPercent;
            }
        }

        private string text = String.Empty;
        public string Text
        {
            get
            {
                return text;
            }
            set
            {
                SetAndNotify(ref text, value, () => Text);
            }
        }
    }

    public class MoCopyProgressViewModel : BindableObject
    {
        protected bool isVisibleInMo = false;
        public bool IsVisibleInMo
        {
            get
            {
                return isVisibleInMo;
            }
            set
            {
                SetAndNotify(ref isVisibleInMo, value, () => IsVisibleInMo);
            }
        }

        protected bool isVisibleInMp = false;
        public bool IsVisibleInMp
        {
            get
            {
                return isVisibleInMp;
            }
            set
            {
                SetAndNotify(ref isVisibleInMp, value, () => IsVisibleInMp);
            }
        }

        /// <summary>
        /// Created once and exposed through getters only, so bindings always point to the same
        /// import and export objects.
        /// </summary>
        protected MoCopyOpProgressViewModel importProgress = new MoCopyOpProgressViewModel();
        public MoCopyOpProgressViewModel ImportProgress
        {
            get
            {
                return importProgress;
            }
        }

        /// <summary>
        /// The export counterpart of importProgress, also fixed for the lifetime of this view
        /// model.
        /// </summary>
        protected MoCopyOpProgressViewModel exportProgress = new MoCopyOpProgressViewModel();
        public MoCopyOpProgressViewModel ExportProgress
        {
            get
            {
                return exportProgress;
            }
        }

        protected string statusText = String.Empty;
        public string StatusText
        {
            get
            {
                return statusText;
            }
            set
            {
                SetAndNotify(ref statusText, value, () => StatusText);
            }
        }

        protected bool isStatusTextVisible = false;
        public bool IsStatusTextVisible
        {
            get
            {
                return isStatusTextVisible;
            }
            set
            {
                SetAndNotify(ref isStatusTextVisible, value, () => IsStatusTextVisible);
            }
        }

        private bool isCancelButtonClose = false;
        public bool IsCancelButtonClose
        {
            get
            {
                return isCancelButtonClose;
            }
            set
            {
                SetAndNotify(ref isCancelButtonClose, value, () => IsCancelButtonClose);
            }
        }

        private bool isDetailsButtonVisible = false;
        public bool IsDetailsButtonVisible
        {
            get
            {
                return isDetailsButtonVisible;
            }
            set
            {
                SetAndNotify(ref isDetailsButtonVisible, value, () => IsDetailsButtonVisible);
            }
        }
    }
}
