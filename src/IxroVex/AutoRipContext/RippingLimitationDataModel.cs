/*
 * Holds the station and bandwidth ripping limitations and keeps one of them as the selected
 * limitation. The choice is mirrored into each limitation's IsSelected flag whenever it changes
 * through the setter. The constructor picks the initial selection, and the setter accepts only
 * allowed choices. Update moves the selection to the other limitation when the current one is no
 * longer allowed, then refreshes both.
 */
using System;
using ManagedInterfaces;
using System.Collections.Generic;
using AutoRip;

namespace IxroVex.AutoRipContext
{
    public class RippingLimitationDataModel : BindableObject, RippingLimitationDataModelInterface
    {
        private RippingLimitationInterface stationLimitation;
        private RippingLimitationInterface bandwidthLimitation;
        private List<RippingLimitationInterface> limitations;

        private RippingLimitationInterface selectedLimitation;
        
        /// <summary>
        /// Both arguments are required. A limitation is the initial choice only when allowed and
        /// already selected; if both qualify, station wins because it is checked last, and if
        /// neither does, station is chosen regardless.
        /// </summary>
        public RippingLimitationDataModel(RippingLimitationInterface bandwidthLimitation, RippingLimitationInterface stationLimitation)
        {
            this.bandwidthLimitation = bandwidthLimitation;
            if (bandwidthLimitation == null)
            {
                throw new ArgumentNullException("bandwidthLimitation");
            }

            if (BandwidthLimitation.IsAllowed && BandwidthLimitation.IsSelected)
            {
                selectedLimitation = BandwidthLimitation;
            }
            
            this.stationLimitation = stationLimitation;
            if (stationLimitation == null)
            {
                throw new ArgumentNullException("stationLimitation");
            }

            if (StationLimitation.IsAllowed && StationLimitation.IsSelected)
            {
                selectedLimitation = StationLimitation;
            }

            if (selectedLimitation == null)
            {
                selectedLimitation = StationLimitation;
            }

            limitations = new List<RippingLimitationInterface>();
            // Limitations lists station first, then bandwidth.
            limitations.Add(StationLimitation);
            limitations.Add(BandwidthLimitation);

            
        }


        #region RippingLimitationDataModelInterface Members
        public virtual RippingLimitationInterface StationLimitation
        {
            get { return stationLimitation; }
        }

        public virtual RippingLimitationInterface BandwidthLimitation
        {
            get { return bandwidthLimitation; }
        }

        public virtual List<RippingLimitationInterface> Limitations
        {
            get{ return limitations; }
        }

        public virtual RippingLimitationInterface SelectedLimitation
        {
            get { return selectedLimitation; }
            set {
                // Null or disallowed values are rejected: the selection stays as it is and a
                // delayed notification lets bindings re-read the current value.
                if (value != null && value.IsAllowed)
                {
                    if (selectedLimitation != null && selectedLimitation != value)
                    {
                        selectedLimitation.IsSelected = false;
                    }
                    selectedLimitation = value;
                    if (selectedLimitation != null)
                    {
                        selectedLimitation.IsSelected = true;
                    }
                    Notify("SelectedLimitation");
                }
                else
                {
                    DelayedNotify("SelectedLimitation");
                }
            }
        }

        
        public virtual void Update()
        {
            Notify("Limitations");
            // The IsAllowed test sees the state before the two Update calls below. The switch goes
            // through the setter, so if the other limitation is not allowed either, the selection
            // is left unchanged.
            if (!SelectedLimitation.IsAllowed)
            {
                if (SelectedLimitation != StationLimitation)
                {
                    SelectedLimitation = StationLimitation;
                }
                else
                {
                    SelectedLimitation = BandwidthLimitation;
                }
            }
            
            StationLimitation.Update();
            BandwidthLimitation.Update();
        }
        #endregion
    }
}
