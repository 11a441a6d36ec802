using System;
using System.Collections.Generic;
using ManagedInterfaces;

namespace IxroVex.AutoRipContext
{
    /// <summary>
    /// Parses the configuration string that comes from the server
    /// </summary>
    class ConfigParser
    {
        /// <summary>
        /// Parses the configuration string that comes from the sever.
        /// Creates and returns a list of integer values
        /// The parameter must look like: "2, 5, 10, 15, 50, 100"
        /// Mixing of comma and space is allowed
        /// </summary>
        /// <param name="configString">The configuration string</param>
        /// <returns></returns>
        public static List<int> ParseConfigLimitsString(String configString)
        {
            List<int> listServerLimits = new List<int>();

            char[] delimiters = new char[] { ' ', ',', '\t', '\n'};

            Array limitsStrArray = configString.Split(delimiters);

            foreach (String limitStr in limitsStrArray)
            {
                if (!String.IsNullOrEmpty(limitStr))
                {
                    try
                    {
                        int serverLimit = Int32.Parse(limitStr);
                        listServerLimits.Add(serverLimit);
                    }
                    catch(Exception)
                    {
#if DEBUG
                        System.Diagnostics.Debug.WriteLine("Exception while reading value " + limitStr + " from the autorip config");
#endif
                    }
                }
            }
            return listServerLimits;
        }
    }


    /// <summary>
    /// Implementation of the Station Limitation item. Values are taken from server.
    /// </summary>
    class StationLimitConfig : AutoRip.RippingLimitationConfigInterface
    {
        IFeaturesValidator _featuresValidator;
        IAutoRipConfig _cfg;
        public StationLimitConfig(IFeaturesValidator featuresValidator, IAutoRipConfig cfg)
        {
            _featuresValidator = featuresValidator;
            if (featuresValidator == null)
            {
                throw new ArgumentNullException("featuresValidator");
            }

            _cfg = cfg;
            if (cfg == null)
            {
                throw new ArgumentNullException("IAutoRipConfig");
            }
        }
        /// <summary>
        /// Get a sorted listthe limit values available. Values are taken from server.
        /// </summary>
        public List<int> LimitValues
        {
            get
            {
                return ConfigParser.ParseConfigLimitsString(_cfg.getListServersCount());
            }
        }
        /// <summary>
        /// Get the minimum allowed limit value
        /// </summary>
        public int MinLimit
        {
            get 
            { 
                return 0; 
            }
        }

        /// <summary>
        /// Get a maximum allowed limit value
        /// </summary>
        public int MaxLimit
        {
            get
            {
                // Internally 7 is used as maximum station number value, to mark 
                // the value as unlimited.
                if (!_featuresValidator.isFeatureAllowed(EnumTormeraFeatures.cAutoRipUnlimitedStations, false))
                {
                    return 7;
                }
                return Int32.MaxValue;
            }
        }
     
        /// <summary>
        /// Return the current limit if the item is selected. Otherweise returns the maximum limit possible.
        /// </summary>
        public int Limit
        {
            get
            {
                if (!IsSelected)
                {
                    return MaxLimit;
                }
                return _cfg.getMaxNrOfServers();
            }
            set
            {
                _cfg.setMaxNrOfServers(value);
            }
        }

        /// <summary>
        /// Returns whether the item is selected or not.
        /// When not selected, ripper should rip the maximum limit possible (see MaxLimit attribute)
        /// </summary>
        public bool IsSelected
        {
            get 
            { 
                return _cfg.getLimitServers(); 
            }
            set 
            { 
                _cfg.setLimitServers(value); 
            }
        }

        /// <summary>
        /// This item is always allowed. Therefore this returns always true.
        /// </summary>
        public bool IsAllowed
        {
            get 
            { 
                return true; 
            }
        }
    }

    /// <summary>
    /// Implementation of the Bandwidth limitation item. Values are taken from server.
    /// </summary>
    class BandwidthLimitConfig : AutoRip.RippingLimitationConfigInterface
    {
        IFeaturesValidator _featuresValidator;
        IAutoRipConfig _cfg;
        public BandwidthLimitConfig(IFeaturesValidator featuresValidator, IAutoRipConfig cfg)
        {
            _featuresValidator = featuresValidator;
            if (featuresValidator == null)
            {
                throw new ArgumentNullException("featuresValidator");
            }

            _cfg = cfg;
            if (cfg == null)
            {
                throw new ArgumentNullException("IAutoRipConfig");
            }
        }

        public List<int> LimitValues
        {
            get
            {
                return ConfigParser.ParseConfigLimitsString(_cfg.getBandwidthLimits());
            }
        }

        public int MinLimit
        {
            get { return 384; }
        }

        public int MaxLimit
        {
            get { return Int32.MaxValue; }
        }
        /// <summary>
        /// Return the current limit if the item is selected. Otherweise returns the maximum limit possible.
        /// </summary>
        public int Limit
        {
            get
            {
                if (! IsSelected)
                {
                    return MaxLimit;
                }
                return _cfg.getUserBandwidth();
            }
            set
            {
                _cfg.setUserBandwidth(value);
            }
        }

        public bool IsSelected
        {
            get { return _cfg.getLimitBandwidth(); }
            set { _cfg.setLimitBandwidth(value); }
        }

        public bool IsAllowed
        {
            get { return _featuresValidator.isFeatureAllowed(EnumTormeraFeatures.cAutoRipUnlimitedStations, false); }
        }
    }
}
