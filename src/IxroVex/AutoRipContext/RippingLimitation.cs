using System;
using ManagedInterfaces;
using AutoRip;

using System.Collections.Generic;

using System.Linq;

namespace IxroVex.AutoRipContext {
    /// <summary>
    /// The actual limitation, the user has selected for the ripping and recording.
    /// </summary>
    public class RippingLimitation : BindableObject, RippingLimitationInterface {
        /// <summary>
        /// Persistant configuration.
        /// </summary>
        private RippingLimitationConfigInterface config;

        /// <summary>
        /// All integer-values, the user may choose as a limitat for the ripping.
        /// </summary>
        private List<int> limits;

        public RippingLimitation(RippingLimitationConfigInterface config) {
            this.config = config;

            if (config == null) {
                throw new ArgumentNullException("rippingLimitationConfig");
            }

            this.Update();
        }

        public virtual List<int> LimitValues {
            get {
                return this.limits;
            }
        }

        /// <summary>
        /// The actual ripping limit for the user (a station count or a bandwidth in kbit/s).
        /// </summary>
        public virtual int CurrentLimit {
            get {
                /* if the limit has been set by hand, the limit is exactly the value
                 * in the configuration.
                 */                
                if (this.LimitValues.IndexOf(this.config.Limit) != -1) {
                    return this.config.Limit;
                }

                /* otherwise, the value should be taken from the value-list. The list
                 * is sorted to be found the nearest value for the actual limit.
                 */
                int selectedLimitValue = this.LimitValues.Find(item => item >= this.config.Limit);
                // Find returns the first entry not below the stored limit, which is the smallest
                // allowed value at or above it because Update sorts the list ascending. With
                // limits {64, 128, 256} and a stored 100 the result is 128. When no entry
                // qualifies, Find yields the int default 0, and that is replaced by MaxLimit.
                if (selectedLimitValue == 0) {
                    selectedLimitValue = this.config.MaxLimit;
                }

                return selectedLimitValue;
            }
            set {
                // The new value is moved up to the nearest list entry before it is stored, so the
                // configuration holds a list value or MaxLimit. The change is reported whenever
                // the incoming value differs from the stored one.
                if (this.config.Limit != value) {
                    /* if the new limit is in the list, we can take 1:1 the value from the config
                     */
                    if (this.LimitValues.IndexOf(value) != -1) {
                        config.Limit = value;
                    }
                    else {
                        int selectedLimitValue = this.LimitValues.Find(item => item >= value);
                        if (selectedLimitValue == 0) {
                            selectedLimitValue = this.config.MaxLimit;
                        }
                        config.Limit = selectedLimitValue;
                    }

                    this.Notify("CurrentLimit");
                }
            }
        }

        /// <summary>
        /// Indicates, that the user requested recording.
        /// </summary>
        public virtual bool IsSelected {
            get {
                return this.config.IsSelected;
            }
            set {
                if (this.config.IsSelected != value) {
                    this.config.IsSelected = value;

                    this.Notify("IsSelected");
                }
            }
        }

        /// <summary>
        /// The user is at all allowed to make recordings.
        /// </summary>
        public virtual bool IsAllowed {
            get {
                return this.config.IsAllowed;
            }
        }

        /// <summary>
        /// Rebuilds the selectable limits from the configuration. Only values in the inclusive
        /// range [MinLimit, MaxLimit] are kept, and duplicates stay. The ascending sort must
        /// remain, because CurrentLimit relies on it.
        /// </summary>
        public virtual void Update() {
            this.limits = new List<int>();
            foreach(int limit in this.config.LimitValues) {
                if(this.config.MinLimit <= limit
                   && limit <= this.config.MaxLimit) {
                    this.limits.Add(limit);
                }
            }

            /* add the maximal possible value of type integer, if there is no upper limit
             */
            if(this.config.MaxLimit == int.MaxValue) {
                this.limits.Add(int.MaxValue);
            }

            this.limits.Sort();

            // CurrentLimit is derived from the list, so it is announced again as well.
            this.Notify("LimitValues");
            this.Notify("CurrentLimit");
        }
    }
}
