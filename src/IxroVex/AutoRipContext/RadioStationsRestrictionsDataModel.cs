/*
 * Keeps the radio stream restrictions as a bindable model that raises change notifications. The
 * restrictions cover which formats (MP3, WMA, AAC) are allowed for browsing and for mass ripping,
 * plus the minimum bitrate and recordability for each. Values come in through LoadFromConfig from
 * an IRadioStationsRestrictionsCfg and go back out through SaveToConfig. In the simple view, one
 * stream filter type and one quality entry drive CalculateAdvancedSettings, which writes every
 * per-format field straight to its backing field; the advanced view keeps per-format values as
 * they were loaded or set. Clone copies the state, and the two Is…SettingsChanged methods compare
 * browsing or mass ripping fields against another instance.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using ManagedInterfaces;
using System.Collections.Generic;
using Utils;
using static IxroVex.AutoRipContext.RadioStationsRestrictionsDataModel;

namespace IxroVex.AutoRipContext
{
    public class RadioStationsRestrictionsDataModel : BindableObject, AutoRip.IRadioStationsRestrictionsDataModel, ICloneable
    {
        protected RTBusinessLogic _bsLogic;

        /// <summary>
        /// Simple-view quality choice; LoadFromConfig, ResetToDefault and ResetToAllStations look
        /// it up in _qualityToBitrateValueList, so it refers to one of that list's entries, or null
        /// if a lookup finds no match.
        /// </summary>
        protected QualityToBitrateValue _simpleViewMinBitrateForAllTypes;
        /// <summary>
        /// Fixed quality levels built in the constructor. The entry with bitrate -1 is paired with
        /// bitrate_quality_all, and the Observer getters map -1 to their lowest value.
        /// </summary>
        protected List<QualityToBitrateValue> _qualityToBitrateValueList;
        /// <summary>
        /// Ascending list of selectable minimum bitrates, starting at -1; CalculateAdvancedSettings
        /// picks the derived WMA minimum from it, so it must stay sorted for SkipWhile to find the
        /// next larger value.
        /// </summary>
        protected List<int> _minBitrateValues;

        protected eStreamFilterType _simpleViewStreamFilterType = eStreamFilterType.mp3wma;
        protected eMultiStreams _multiStreams = eMultiStreams.best_streams;

        /// <summary>
        /// Divisor that turns the MP3 minimum into the WMA and AAC minimum in
        /// CalculateAdvancedSettings.
        /// </summary>
        protected static double BITRATE_FACTOR = 1.6;
        public static readonly int MAX_MP3_BITRATE = 640;
        public static readonly int MAX_AAC_BITRATE = 640;

        /// <summary>
        /// Values used by ResetToDefault. DefaultBitrate must equal a MinBitrate in the quality
        /// list, or the lookup there yields null and CalculateAdvancedSettings then throws.
        /// </summary>
        public static eStreamFilterType DefaultStreamFilterType = eStreamFilterType.mp3wma;
        public static Int32 DefaultBitrate = 128;
        public static eMultiStreams DefaultMultipleStreamsFilter = eMultiStreams.best_streams;

        public class QualityToBitrateValue
        {
            public QualityToBitrateValue(eQuality q, Int32 bitrate)
            {
                Quality = q;
                MinBitrate = bitrate;
            }

            public eQuality Quality { get; set; }
            public Int32 MinBitrate { get; set; }
        };

        public enum eRestrictType : int
        {
            simple = 0,
            advanced
        };

        protected eRestrictType _restrictType;

        protected bool _enableAACBrowsing;
        protected bool _enableAACMassRipping;

        protected Int32 _minMP3BrowsingBitrate;
        protected Int32 _minWMABrowsingBitrate;
        protected Int32 _minAACBrowsingBitrate;
        protected bool _enableMP3Browsing;
        protected bool _enableWMABrowsing;

        protected Int32 _minMP3MassRippingBitrate;
        protected Int32 _minWMAMassRippingBitrate;
        protected Int32 _minAACMassRippingBitrate;
        protected bool _enableMP3MassRipping;
        protected bool _enableWMAMassRipping;

        protected IRadioStationsRestrictionsCfg _stationsRestrictionsCfg;

        /// <summary>
        /// 640 when MP3 mass ripping is enabled, otherwise 0; together with a zero minimum this is
        /// what IsRadioRestrictionsOkForWishHunting rejects.
        /// </summary>
        public Int32 ObserverMaxMp3Bitrate => EnableMP3MassRipping ? MAX_MP3_BITRATE: 0;

        /// <summary>
        /// Maps the MP3 mass ripping minimum for observers. Disabled gives 0, the -1 quality gives
        /// 1, and any other value passes through, so 128 stays 128.
        /// </summary>
        public Int32 ObserverMinMp3Bitrate
        {
            get {
                if (EnableMP3MassRipping == false) return 0;
                if (MinMP3MassRippingBitrate == -1) return 1;
                return MinMP3MassRippingBitrate;
            }
        }

        /// <summary>
        /// Unlike the MP3 pair, the AAC range ignores the enable flag, which is exposed separately
        /// as ObserverIsAacEnabled; a -1 minimum is reported as 8.
        /// </summary>
        public Int32 ObserverMaxAacBitrate => MAX_AAC_BITRATE;
        public Int32 ObserverMinAacBitrate => (MinAACMassRippingBitrate == -1) ? 8 : MinAACMassRippingBitrate;
        public bool ObserverIsAacEnabled => EnableAACMassRipping;

        /// <summary>
        /// Used only by Clone, which fills every list and setting through the object initializer.
        /// </summary>
        private RadioStationsRestrictionsDataModel()
        {
        }
        /// <summary>
        /// The two lists must exist before LoadFromConfig runs, because the load searches
        /// _qualityToBitrateValueList and CalculateAdvancedSettings reads _minBitrateValues. The
        /// station counters are zeroed after loading.
        /// </summary>
        public RadioStationsRestrictionsDataModel(IRadioStationsRestrictionsCfg cfg)
        {
            _stationsRestrictionsCfg = cfg;

            SimpleViewStreamFilterType = eStreamFilterType.mp3wma;

            _qualityToBitrateValueList = new List<QualityToBitrateValue>();
            _qualityToBitrateValueList.Add(new QualityToBitrateValue(eQuality.bitrate_quality_all, -1));
            _qualityToBitrateValueList.Add(new QualityToBitrateValue(eQuality.bitrate_quality_medium, 96));
            _qualityToBitrateValueList.Add(new QualityToBitrateValue(eQuality.bitrate_quality_good, 128));
            _qualityToBitrateValueList.Add(new QualityToBitrateValue(eQuality.bitrate_quality_better, 160));
            _qualityToBitrateValueList.Add(new QualityToBitrateValue(eQuality.bitrate_quality_verygood, 192));
            _qualityToBitrateValueList.Add(new QualityToBitrateValue(eQuality.bitrate_quality_excellent, 256));
            
            _minBitrateValues = new List<Int32>();
            _minBitrateValues.Add(-1); _minBitrateValues.Add(8); _minBitrateValues.Add(16); _minBitrateValues.Add(24);
            _minBitrateValues.Add(32); _minBitrateValues.Add(48); _minBitrateValues.Add(56); _minBitrateValues.Add(64);
            _minBitrateValues.Add(80); _minBitrateValues.Add(96); _minBitrateValues.Add(112); _minBitrateValues.Add(128);
            _minBitrateValues.Add(160); _minBitrateValues.Add(192); _minBitrateValues.Add(224); _minBitrateValues.Add(256);
            _minBitrateValues.Add(300); _minBitrateValues.Add(320);

            LoadFromConfig(_stationsRestrictionsCfg);

            TotalStations = 0;
            StationsAvailableForBrowsing = 0;
            StationsAvailableForMassRecordingAndWishHunting = 0;
        }

        /// <summary>
        /// Creates a new model that shares the same list instances as this one rather than copying
        /// them, so the cloned simple-view quality is found by bitrate in that shared list and
        /// still compares equal by reference. SimpleViewMinBitrateForAllTypes must not be null
        /// here. The config reference is not carried over, so the clone's LoadFromConfig and
        /// SaveToConfig need a cfg passed in explicitly.
        /// </summary>
        public object Clone()
        {
            return new RadioStationsRestrictionsDataModel() {
                RestrictType = RestrictType,
                _simpleViewStreamFilterType = SimpleViewStreamFilterType,
                _multiStreams = MultiStreamsFilter,
                _qualityToBitrateValueList = QualityToBitrateValueList,
                _simpleViewMinBitrateForAllTypes = QualityToBitrateValueList.FirstOrDefault(it => it.MinBitrate == SimpleViewMinBitrateForAllTypes.MinBitrate),
                _minRecordability = MinRecordability,
                _minBitrateValues = _minBitrateValues,

                _enableMP3Browsing = EnableMP3Browsing,
                _minMP3BrowsingBitrate = MinMP3BrowsingBitrate,
                _enableWMABrowsing = EnableWMABrowsing,
                _minWMABrowsingBitrate = MinWMABrowsingBitrate,
                _enableAACBrowsing = EnableAACBrowsing,
                _minAACBrowsingBitrate = MinAACBrowsingBitrate,
                _browsingMinRecordability = BrowsingMinRecordability,

                _enableMP3MassRipping = EnableMP3MassRipping,
                _minMP3MassRippingBitrate = MinMP3MassRippingBitrate,
                _enableWMAMassRipping = EnableWMAMassRipping,
                _minWMAMassRippingBitrate = MinWMAMassRippingBitrate,
                _enableAACMassRipping = EnableAACMassRipping,
                _minAACMassRippingBitrate = MinAACMassRippingBitrate,
                _massRippingMinRecordability = MassRippingMinRecordability,

                TotalStations = TotalStations,
                StationsAvailableForBrowsing = StationsAvailableForBrowsing,
                StationsAvailableForMassRecordingAndWishHunting = StationsAvailableForMassRecordingAndWishHunting
            };
        }

        /// <summary>
        /// True as soon as any of several thresholds is tightened past the built-in baseline. That
        /// means a simple or MP3 minimum above 128, a WMA minimum above 96, any recordability above
        /// 0, or MP3 or WMA disabled for either use. For example, choosing the 160 quality returns
        /// true. AAC flags and bitrates play no part in the result.
        /// </summary>
        public bool IsMoreRestrictiveThanDefaults
        {
            get
            {
                if(SimpleViewMinBitrateForAllTypes.MinBitrate > 128 || 
                   MinRecordability > 0 ||
                   EnableMP3Browsing == false ||
                   EnableMP3MassRipping == false ||
                   MinMP3BrowsingBitrate > 128 || MinMP3MassRippingBitrate > 128 ||

                   EnableWMABrowsing == false ||
                   EnableWMAMassRipping == false ||
                   MinWMABrowsingBitrate > 96 || MinWMAMassRippingBitrate > 96 ||

                   BrowsingMinRecordability > 0 || MassRippingMinRecordability > 0)
                return true;

                return false;
            }
        }

        public bool IsAacEnabled
        {
            get
            {
                if(EnableAACBrowsing || EnableAACMassRipping)
                    return true;
                return false;
            }
        }

        /// <summary>
        /// The setters below assign and raise Notify only when the new value differs, so assigning
        /// an equal value raises nothing.
        /// </summary>
        public eMultiStreams MultiStreamsFilter
        {
            get
            {
                return _multiStreams;
            }
            set
            {
                if(_multiStreams != value)
                {
                    _multiStreams = value;
                    Notify("MultiStreamsFilter");
                }
            }
        }

        /// <summary>
        /// The change test compares references, so assigning a different QualityToBitrateValue with
        /// the same bitrate still notifies.
        /// </summary>
        public QualityToBitrateValue SimpleViewMinBitrateForAllTypes
        {
            get
            {
                return _simpleViewMinBitrateForAllTypes;
            }
            set
            {
                if(_simpleViewMinBitrateForAllTypes != value)
                {
                    _simpleViewMinBitrateForAllTypes = value;
                    Notify("SimpleViewMinBitrateForAllTypes");
                }
            }
        }
        public eStreamFilterType SimpleViewStreamFilterType
        {
            get
            {
                return _simpleViewStreamFilterType;
            }
            set
            {
                if (value != _simpleViewStreamFilterType)
                {
                    _simpleViewStreamFilterType = value;
                    Notify("SimpleViewStreamFilterType");
                }
            }
        }

        public Int32 MinMP3BrowsingBitrate
        {
            get
            {
                return _minMP3BrowsingBitrate;
            }
            set
            {
                if (value != _minMP3BrowsingBitrate)
                {
                    _minMP3BrowsingBitrate = value;
                    Notify("MinMP3BrowsingBitrate");
                }
            }
        }

        public Int32 MinWMABrowsingBitrate
        {
            get
            {
                return _minWMABrowsingBitrate;
            }
            set
            {
                if (value != _minWMABrowsingBitrate)
                {
                    _minWMABrowsingBitrate = value;
                    Notify("MinWMABrowsingBitrate");
                }
            }
        }
        public Int32 MinAACBrowsingBitrate
        {
            get
            {
                return _minAACBrowsingBitrate;
            }
            set
            {
                if (value != _minAACBrowsingBitrate)
                {
                    _minAACBrowsingBitrate = value;
                    Notify("MinAACBrowsingBitrate");
                }
            }
        }
        public bool EnableMP3Browsing
        {
            get
            {
                return _enableMP3Browsing;
            }
            set
            {
                if (value != _enableMP3Browsing)
                {
                    _enableMP3Browsing = value;
                    Notify("EnableMP3Browsing");
                }
            }
        }
        public bool EnableWMABrowsing
        {
            get
            {
                return _enableWMABrowsing;
            }
            set
            {
                if (value != _enableWMABrowsing)
                {
                    _enableWMABrowsing = value;
                    Notify("EnableWMABrowsing");
                }
            }
        }

        public bool EnableAACBrowsing
        {
            get
            {
                return _enableAACBrowsing;
            }
            set
            {
                if (value != _enableAACBrowsing)
                {
                    _enableAACBrowsing = value;
                    Notify("EnableAACBrowsing");
                }
            }
        }

        public Int32 MinMP3MassRippingBitrate
        {
            get
            {
                return _minMP3MassRippingBitrate;
            }
            set
            {
                if (value != _minMP3MassRippingBitrate)
                {
                    _minMP3MassRippingBitrate = value;
                    Notify("MinMP3MassRippingBitrate");
                }
            }
        }

        public Int32 MinWMAMassRippingBitrate
        {
            get
            {
                return _minWMAMassRippingBitrate;
            }
            set
            {
                if (value != _minWMAMassRippingBitrate)
                {
                    _minWMAMassRippingBitrate = value;
                    Notify("MinWMAMassRippingBitrate");
                }
            }
        }

        public Int32 MinAACMassRippingBitrate
        {
            get
            {
                return _minAACMassRippingBitrate;
            }
            set
            {
                if (value != _minAACMassRippingBitrate)
                {
                    _minAACMassRippingBitrate = value;
                    Notify("MinAACMassRippingBitrate");
                }
            }
        }

        public bool EnableMP3MassRipping
        {
            get
            {
                return _enableMP3MassRipping;
            }
            set
            {
                if (value != _enableMP3MassRipping)
                {
                    _enableMP3MassRipping = value;
                    Notify("EnableMP3MassRipping");
                }
            }
        }
        public bool EnableWMAMassRipping
        {
            get
            {
                return _enableWMAMassRipping;
            }
            set
            {
                if (value != _enableWMAMassRipping)
                {
                    _enableWMAMassRipping = value;
                    Notify("EnableWMAMassRipping");
                }
            }
        }
        public bool EnableAACMassRipping
        {
            get
            {
                return _enableAACMassRipping;
            }
            set
            {
                if (value != _enableAACMassRipping)
                {
                    _enableAACMassRipping = value;
                    Notify("EnableAACMassRipping");
                }
            }
        }

        /// <summary>
        /// Notifies IsSimpleViewSettings, the property computed from RestrictType, instead of
        /// RestrictType itself.
        /// </summary>
        public eRestrictType RestrictType
        {
            get
            {
                return _restrictType;
            }
            set
            {
                if (_restrictType != value)
                {
                    _restrictType = value;
                    Notify("IsSimpleViewSettings");
                }
            }
        }

        /// <summary>
        /// Returns the live list, which clones share, so changes made through it are seen by every
        /// instance that shares it.
        /// </summary>
        public List<QualityToBitrateValue> QualityToBitrateValueList { get { return _qualityToBitrateValueList; } }
        public List<Int32> MinBitrateValues { get { return _minBitrateValues; } }
        public bool IsSimpleViewSettings { get { return(RestrictType == eRestrictType.simple); } }
        
        /// <summary>
        /// Reads the view type, filter type and multi-stream filter, then the simple quality and
        /// recordability; the order matters because the branch at the end depends on RestrictType
        /// and the simple quality.
        /// </summary>
        public void LoadFromConfig(IRadioStationsRestrictionsCfg cfg)
        {
            RestrictType = (eRestrictType)cfg.getCurrentSettingsView();

            SimpleViewStreamFilterType = (eStreamFilterType)cfg.getSimpleSettingsValidStreamType();
            MultiStreamsFilter = (eMultiStreams)cfg.getShowMultiStreamsFilter();

            // The simple quality is not stored on its own; it is recovered from the MP3 mass
            // ripping minimum, which SaveToConfig writes as that quality's bitrate in the simple
            // view.
            Int32 minBitrate = cfg.getMinMP3MassRippingBitrate();
            SimpleViewMinBitrateForAllTypes = _qualityToBitrateValueList.FirstOrDefault(it => (it.MinBitrate == minBitrate));
            // A bitrate with no matching quality, such as 112 saved from the advanced view, falls
            // back to the first entry, the -1 level.
            if(SimpleViewMinBitrateForAllTypes == null)
                SimpleViewMinBitrateForAllTypes = _qualityToBitrateValueList[0];
            
            MinRecordability = cfg.getMinRecodability();

            // In the simple view the per-format values stored in the config are ignored and
            // recomputed from the simple settings; only the advanced view reads them one by one.
            if (RestrictType == eRestrictType.simple)
                CalculateAdvancedSettings();
            else
            {
                MinMP3BrowsingBitrate = cfg.getMinMP3BrowseBitrate();
                MinAACBrowsingBitrate = cfg.getMinAACBrowseBitrate();
                MinWMABrowsingBitrate = cfg.getMinWMABrowseBitrate();
                EnableMP3Browsing = cfg.getEnableMP3Browse();
                EnableWMABrowsing = cfg.getEnableWMABrowse();
                EnableAACBrowsing = cfg.getEnableAACBrowse();

                MinMP3MassRippingBitrate = cfg.getMinMP3MassRippingBitrate();
                MinWMAMassRippingBitrate = cfg.getMinWMAMassRippingBitrate();
                MinAACMassRippingBitrate = cfg.getMinAACMassRippingBitrate();
                EnableMP3MassRipping = cfg.getEnableMP3MassRipping();
                EnableWMAMassRipping = cfg.getEnableWMAMassRipping();
                EnableAACMassRipping = cfg.getEnableAACMassRipping();

                BrowsingMinRecordability = cfg.getBrowsingMinRecodability();
                MassRippingMinRecordability = cfg.getMassRippingMinRecodability();
            }
            // IsMoreRestrictiveThanDefaults is computed, so it gets no notification of its own
            // when its inputs change; this raises one after a load.
            Notify("IsMoreRestrictiveThanDefaults");
        }

        /// <summary>
        /// Derives every per-format setting from the simple view, with browsing and mass ripping
        /// getting identical values. It writes backing fields directly, so no per-property
        /// notifications fire; NotifyUpdateAdvancedSettings raises them. A filter type not handled
        /// below leaves all three formats disabled.
        /// </summary>
        public void CalculateAdvancedSettings()
        {
            bool enableMP3 = false, enableWMA = false, enableAAC = false;
            if(SimpleViewStreamFilterType == eStreamFilterType.all) // all
            {
                enableAAC = enableMP3 = enableWMA = true;
            }
            else if(SimpleViewStreamFilterType == eStreamFilterType.mp3wma) // mp3 and wma
            {
                enableMP3 = enableWMA = true;
            }
            else  if(SimpleViewStreamFilterType == eStreamFilterType.mp3) // only mp3
            {
                enableMP3 = true;  
            }
            else if (SimpleViewStreamFilterType == eStreamFilterType.aac) // only aac
            {
                enableAAC = true;
            }
            else if (SimpleViewStreamFilterType == eStreamFilterType.wma) // wma
            {
                enableWMA = true;
            }

            _enableMP3Browsing = _enableMP3MassRipping = enableMP3;
            _enableWMABrowsing = _enableWMAMassRipping = enableWMA;
            _enableAACBrowsing = _enableAACMassRipping = enableAAC;

            // MP3 uses the simple quality's bitrate unchanged for both browsing and mass ripping.
            _minMP3MassRippingBitrate = _minMP3BrowsingBitrate = SimpleViewMinBitrateForAllTypes.MinBitrate;

            // The -1 level carries over to WMA as -1, and from there to AAC.
            if(SimpleViewMinBitrateForAllTypes.MinBitrate == -1)
            {
                _minWMABrowsingBitrate = -1;
            }
            else
            {
                // Divides by 1.6 and rounds, then takes the first listed value strictly greater.
                // For example, MP3 128 gives 80 and then 96, 192 gives 120 and then 128, and 256
                // gives 160 and then 192. If nothing is larger, FirstOrDefault returns 0.
                Int32 bit = Convert.ToInt32(MinMP3BrowsingBitrate / BITRATE_FACTOR);
                _minWMABrowsingBitrate = _minBitrateValues.SkipWhile(p => p <= bit).FirstOrDefault();
            }

            // The WMA browsing value also becomes the WMA mass ripping and both AAC minimums, and
            // the single simple recordability is copied to both uses.
            _minAACBrowsingBitrate = _minAACMassRippingBitrate = _minWMAMassRippingBitrate = MinWMABrowsingBitrate;
            _browsingMinRecordability = _massRippingMinRecordability = MinRecordability;
        }

        /// <summary>
        /// Restores the simple-view defaults and recomputes the per-format fields; RestrictType is
        /// left unchanged.
        /// </summary>
        public void ResetToDefault()
        {
            SimpleViewStreamFilterType = DefaultStreamFilterType;
            MultiStreamsFilter = DefaultMultipleStreamsFilter;
            SimpleViewMinBitrateForAllTypes = QualityToBitrateValueList.FirstOrDefault(it => (it.MinBitrate == DefaultBitrate));

            MinRecordability = 0;
            CalculateAdvancedSettings();
        }

        /// <summary>
        /// Widest settings: AAC is included only when MPEG-4 is allowed, the -1 quality sets no
        /// bitrate floor past the Observer mapping, and every multiple stream is shown.
        /// </summary>
        public void ResetToAllStations(bool isMPEG4Allowed)
        {
            SimpleViewStreamFilterType = isMPEG4Allowed ? eStreamFilterType.all : eStreamFilterType.mp3wma;
            MultiStreamsFilter = eMultiStreams.all_streams;
            SimpleViewMinBitrateForAllTypes = QualityToBitrateValueList.FirstOrDefault(it => (it.MinBitrate == -1));

            MinRecordability = 0;
            CalculateAdvancedSettings();
        }

        /// <summary>
        /// Entering the simple view discards the current per-format values by resetting to the
        /// defaults.
        /// </summary>
        public void SwitchToSimpleView()
        {
            RestrictType = eRestrictType.simple;
            ResetToDefault();
        }

        /// <summary>
        /// The advanced view starts from whatever per-format values are current, so values last
        /// computed from the simple view carry over.
        /// </summary>
        public void SwitchToAdvancedView()
        {
            RestrictType = eRestrictType.advanced;
        }

        /// <summary>
        /// Raises notifications for the fields CalculateAdvancedSettings writes silently, plus
        /// MultiStreamsFilter; recordability properties are not included.
        /// </summary>
        public void NotifyUpdateAdvancedSettings()
        {
            Notify("EnableWMAMassRipping");
            Notify("EnableWMABrowsing");
            Notify("EnableAACBrowsing");
            Notify("EnableAACMassRipping");
            Notify("EnableMP3Browsing");
            Notify("EnableMP3MassRipping");
            Notify("MinMP3BrowsingBitrate");
            Notify("MinWMABrowsingBitrate");
            Notify("MinAACBrowsingBitrate");
            Notify("MinMP3MassRippingBitrate");
            Notify("MinWMAMassRippingBitrate");
            Notify("MinAACMassRippingBitrate");
            Notify("MultiStreamsFilter");
        }

        public void SaveToConfig(IRadioStationsRestrictionsCfg cfg)
        {
            // Recomputes first in the simple view so the per-format values written below match the
            // simple selection, including the MP3 mass ripping bitrate that LoadFromConfig uses to
            // recover the quality.
            if (RestrictType == eRestrictType.simple) CalculateAdvancedSettings();

            cfg.setCurrentSettingsView((Int32)RestrictType);
            
            cfg.setSimpleSettingsValidStreamType((Int32)SimpleViewStreamFilterType);
            cfg.setShowMultiStreamsFilter((Int32)MultiStreamsFilter);
            
            cfg.setMinRecodability(MinRecordability);

            cfg.setMinMP3BrowseBitrate(MinMP3BrowsingBitrate);
            cfg.setMinWMABrowseBitrate(MinWMABrowsingBitrate);
            cfg.setMinAACBrowseBitrate(MinAACBrowsingBitrate);
            cfg.setEnableMP3Browse(EnableMP3Browsing);
            cfg.setEnableWMABrowse(EnableWMABrowsing);
            cfg.setEnableAACBrowse(EnableAACBrowsing);

            cfg.setMinMP3MassRippingBitrate(MinMP3MassRippingBitrate);
            cfg.setMinWMAMassRippingBitrate(MinWMAMassRippingBitrate);
            cfg.setMinAACMassRippingBitrate(MinAACMassRippingBitrate);
            cfg.setEnableMP3MassRipping(EnableMP3MassRipping);
            cfg.setEnableWMAMassRipping(EnableWMAMassRipping);
            cfg.setEnableAACMassRipping(EnableAACMassRipping);

            cfg.setBrowsingMinRecodability(BrowsingMinRecordability);
            cfg.setMassRippingMinRecodability(MassRippingMinRecordability);
        }

        /// <summary>
        /// Requires at least one format enabled for browsing and at least one for mass ripping. In
        /// the simple view it first recomputes, so calling it changes the per-format fields; for
        /// example, filter aac enables only AAC and passes.
        /// </summary>
        public bool IsSettingsValid()
        {
            if(RestrictType == eRestrictType.simple)
                CalculateAdvancedSettings();

            if(EnableAACBrowsing == false && EnableMP3Browsing == false && EnableWMABrowsing == false) return false;
            if(EnableAACMassRipping == false && EnableMP3MassRipping == false && EnableWMAMassRipping == false) return false;

            return true;
        }
        /// <summary>
        /// When MP3 mass ripping is enabled the max is 640, so this returns false only when MP3
        /// mass ripping is disabled.
        /// </summary>
        public bool IsRadioRestrictionsOkForWishHunting()
        {
            if(ObserverMinMp3Bitrate == 0 && ObserverMaxMp3Bitrate == 0)
                return false;

            return true;
        }

        /// <summary>
        /// MinRecordability belongs to the simple view; CalculateAdvancedSettings copies it into
        /// the browsing and mass ripping values.
        /// </summary>
        private Int32 _minRecordability;
        private int _browsingMinRecordability;
        private int _massRippingMinRecordability;

        /// <summary>
        /// Counters that are set from outside and only zeroed by the constructor; they do not feed
        /// any restriction logic here.
        /// </summary>
        private int _totalStations;
        private int _stationsAvailableForBrowsing;
        private int _stationsAvailableForMassRecordingAndWishHunting;

        public Int32 MinRecordability { get { return _minRecordability; } set { if (_minRecordability != value) { _minRecordability = value; Notify("MinRecordability"); } } }
        public Int32 BrowsingMinRecordability { get { return _browsingMinRecordability; } set { if (_browsingMinRecordability != value) { _browsingMinRecordability = value; Notify("BrowsingMinRecordability"); } } }
        public Int32 MassRippingMinRecordability { get { return _massRippingMinRecordability; } set { if (_massRippingMinRecordability != value) { _massRippingMinRecordability = value; Notify("MassRippingMinRecordability"); } } }

        public Int32 TotalStations { get { return _totalStations; } set { if (_totalStations != value) { _totalStations = value; Notify("TotalStations"); } } }
        public Int32 StationsAvailableForBrowsing { get { return _stationsAvailableForBrowsing; } set { if (_stationsAvailableForBrowsing != value) { _stationsAvailableForBrowsing = value; Notify("StationsAvailableForBrowsing"); } } }
        public Int32 StationsAvailableForMassRecordingAndWishHunting { get { return _stationsAvailableForMassRecordingAndWishHunting; } set { if (_stationsAvailableForMassRecordingAndWishHunting != value) { _stationsAvailableForMassRecordingAndWishHunting = value; Notify("StationsAvailableForMassRecordingAndWishHunting"); } } }
        /// <summary>
        /// Besides the per-format browsing fields, it also counts simple-view, multi-stream and
        /// MinRecordability changes as browsing changes. Quality is compared by MinBitrate, not by
        /// reference, so entries from different lists still match.
        /// </summary>
        public bool IsBrowsingSettingsChanged(RadioStationsRestrictionsDataModel dt)
        {
            if (SimpleViewStreamFilterType != dt.SimpleViewStreamFilterType ||
                    MultiStreamsFilter != dt.MultiStreamsFilter ||

                    this.SimpleViewMinBitrateForAllTypes.MinBitrate != dt.SimpleViewMinBitrateForAllTypes.MinBitrate ||
                    this.MinRecordability != dt.MinRecordability ||

                    this.EnableMP3Browsing != dt.EnableMP3Browsing ||
                    this.MinMP3BrowsingBitrate != dt.MinMP3BrowsingBitrate ||
                    this.EnableWMABrowsing != dt.EnableWMABrowsing ||
                    this.MinWMABrowsingBitrate != dt.MinWMABrowsingBitrate ||
                    this.EnableAACBrowsing != dt.EnableAACBrowsing ||
                    this.MinAACBrowsingBitrate != dt.MinAACBrowsingBitrate ||

                    this.BrowsingMinRecordability != dt.BrowsingMinRecordability)
                return true;

            return false;
        }

        /// <summary>
        /// Compares only the per-format mass ripping fields; simple-view and multi-stream changes
        /// are not reported here.
        /// </summary>
        public bool IsMassRippingSettingsChanged(RadioStationsRestrictionsDataModel dt)
        {
            if (this.EnableMP3MassRipping != dt.EnableMP3MassRipping ||
                    this.MinMP3MassRippingBitrate != dt.MinMP3MassRippingBitrate ||
                    this.EnableWMAMassRipping != dt.EnableWMAMassRipping ||
                    this.MinWMAMassRippingBitrate != dt.MinWMAMassRippingBitrate ||
                    this.EnableAACMassRipping != dt.EnableAACMassRipping ||
                    this.MinAACMassRippingBitrate != dt.MinAACMassRippingBitrate ||
                    this.MassRippingMinRecordability != dt.MassRippingMinRecordability)
                return true;
            return false;
        }
    }
}
