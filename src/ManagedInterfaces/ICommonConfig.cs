/*
 * Shared settings read through getters, some with setters. The location values from the server
 * come back as strings. The pin-categories warning flag, the default view server and the
 * view-server discovery time can be both read and written, and the discovery time is a DateTime,
 * which is why System is imported.
 */
using System;

namespace ManagedInterfaces
{
    /// <summary>
    /// Settings shared by all components.
    /// </summary>
    public interface ICommonConfig
    {
        string getCountryCodeFromServer();
        string getLanguage();
        string getLatitudeFromServer();
        string getLongitudeFromServer();
        bool getShowPinCategoriesWarningMessage();
        void setShowPinCategoriesWarningMessage(bool show);

        string getDefaultTormeraViewServer();
        void setDefaultTormeraViewServer(string server);
        /// <summary>Path of the local view-server list file.</summary>
        string getTormeraViewServersPath();
        DateTime getTormeraViewServersDiscoveryTime();
        void setTormeraViewServersDiscoveryTime(DateTime time);
    }
}
