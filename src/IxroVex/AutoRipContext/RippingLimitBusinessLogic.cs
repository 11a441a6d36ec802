using IxroVex.Utils;
using AutoRip;
using ManagedInterfaces;
using BelsaTra.BaseServicesNet;
using BelsaTra.Utils;
using System;

namespace IxroVex.AutoRipContext
{
    /// <summary>
    /// This is the main business logic for the ripping limitation system.
    /// </summary>
    internal class RippingLimitBusinessLogic : RippingLimitationBusinessLogicInterface
    {
        private IFeaturesValidator      _featuresValidator;
        private RippingLimitationDataModel _limitationDataModel;
        private IRipperManagerLimits    _ripLimits;

        //==============================================================================
        /// <summary>
        /// This constructor, construsts a default RippingLimitationDataModel with two
        /// RippingLimitations. One is the Bandwidth limitation and one is the Station
        /// limitation.
        /// </summary>
        /// <param name="featuresValidator">This validator acts as an authority checking
        /// if the user is allowed to change the bandwidth limit and if the user can set
        /// the wanted bandwdh limit. The validator takes the user level, and subscription
        /// independant and dependant features, as well as some custom developer
        /// preferences. See the IsValidUserSetting for how bandwidth verification is performed.</param>
        /// <param name="cfg">The auto rip configuration for interaction with the ripper.</param>
        public RippingLimitBusinessLogic(IFeaturesValidator featuresValidator, IAutoRipConfig cfg, IRipperManagerLimits ripLimits)
        {
            _featuresValidator = featuresValidator;
            // Both limit configs below are built with this validator, so a null one is rejected
            // before the data model is created.
            if (featuresValidator == null)
                throw new ArgumentNullException("featuresValidator");

            // Bandwidth is passed first and station second; the data model exposes them as
            // BandwidthLimitation and StationLimitation.
            _limitationDataModel = new RippingLimitationDataModel(new RippingLimitation(new BandwidthLimitConfig(_featuresValidator, cfg)),
                                                                  new RippingLimitation(new StationLimitConfig(_featuresValidator, cfg)));
            _ripLimits = ripLimits;
            // Pushes the initial limits to the ripper at construction, so it never runs without
            // the model's values.
            UpdateLimits();
        }

        #region RippingLimitationBusinessLogicInterface
        //----------------------------------------------------------------------
        /// <summary>
        /// Gets the data model that holds the two RippingLimitations. One for
        /// the Bandwidth limitation. The other for the Station limitation.
        /// </summary>
        public RippingLimitationDataModelInterface LimitationDataModel
        {
            get { return _limitationDataModel; }
        }

        //----------------------------------------------------------------------
        /// <summary>
        /// This method acts as an intercept filter for a given Rippinglimitation.
        /// </summary>
        public bool CheckFeatureIsLimitationAllowed(RippingLimitationInterface limitation)
        {
            // Only the bandwidth limitation is gated, compared by reference. The station
            // limitation, or any other instance, is always allowed.
            if (limitation != _limitationDataModel.BandwidthLimitation ||
                    _featuresValidator.isFeatureAllowed(EnumTormeraFeatures.EnumTormeraFeatures_AutoRip_ManualLimitationControl, true))
                return true;
            return false;
        }
        //----------------------------------------------------------------------
        /// <summary>
        /// When a ripping limitation has changed, this method should be called to
        /// propagate the changes to the Ripper.
        /// </summary>
        public void UpdateLimits()
        {
            // With no ripper limits object, changes stay in the data model only. SetLimits takes
            // the station limit first, then the bandwidth limit.
            if( _ripLimits != null )
                _ripLimits.SetLimits( _limitationDataModel.StationLimitation.CurrentLimit,
                                      _limitationDataModel.BandwidthLimitation.CurrentLimit);
        }
        #endregion
    }
}
