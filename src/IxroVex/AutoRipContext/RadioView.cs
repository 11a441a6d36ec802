using System;
using System.Collections.Generic;
using BelsaTra.Utils;

using jData;
using fastJSON;

namespace IxroVex.AutoRipContext
{
    /// <summary>
    /// Server list response prepared for usage inside a portable device
    /// </summary>
    public class RadioViewServerResponse
    {
        /// <summary>
        /// ServerList returns this list itself, not a copy, so Parse appends to it directly. It is
        /// created in the constructor and is never null.
        /// </summary>
        protected List<RTListItem> _serverList;
        /// <summary>
        /// Creates an instance
        /// </summary>
        public RadioViewServerResponse() 
        {
            _serverList = new List<RTListItem>();
        }

        /// <summary>
        /// List with RTListItems, the objects in the Server List view.
        /// </summary>
        public List<RTListItem> ServerList 
        {
            get
            {
                return _serverList;
            }         
        }

        /// <summary>
        /// Get and set MassRecordingTitle
        /// </summary>
        public String MassRecordingTitle { get; set; }
        /// <summary>
        /// Get and set MassRecordingContext
        /// </summary>
        public String MassRecordingContext { get; set; }
        /// <summary>
        /// Get and set Title
        /// </summary>
        public String Title { get; set; }
        /// <summary>
        /// Get and set Context
        /// </summary>
        public String Context { get; set; }

        public int TotalStationsCount { get; set; }
        public int FilterStationsCount { get; set; }

        /// <summary>
        /// Checks if the MassRecordingTitle string is set and not null.
        /// The server sends null for not set.
        /// </summary>
        public bool IsMassRecordingTitleSetAndNotNull
        {
            get 
            {
                // Only null and jData.ResultSet.NotSetTitle count as not set. Any other value,
                // whatever it contains, counts as set.
                if ( MassRecordingTitle != null && MassRecordingTitle != jData.ResultSet.NotSetTitle )
                    return true;
                return false;
            }   
        }
    }

    /// <summary>
    /// Helper Class to convert the received Server Response 
    /// from JSON Serialized Object into .NET objects.
    /// </summary>
    public class AutoRipServerListParser : IAutoRipDataParser
    {
        /// <summary>
        /// Creates an Instance
        /// </summary>
        public AutoRipServerListParser()
        { }

        /// <summary>
        /// Parses the jsn string as a portable device JSON context.
        /// </summary>
        /// <param name="jsn">portable device JSON context to parse</param>
        /// <returns>returns an StationsCount in case of success, null otherwise</returns>
        public Object ParseStationsCount(Object jsn)
        {
            // A non-string argument fails the cast inside the try, so it returns null just like
            // malformed JSON does. Callers must check for null rather than catch.
            StationsCount stationsCount = null;

            try
            {
                stationsCount = (StationsCount)(fastJSON.JSON.Instance.ToObject((String)jsn, typeof(StationsCount)));
            }
            catch (Exception)
            { }

            return stationsCount;
        }

        /// <summary>
        /// Parses the jsn string as a portable device JSON context.
        /// </summary>
        /// <param name="jsn">portable device JSON context to parse</param>
        /// <returns>returns an StreamMirrors in case of success, null otherwise</returns>
        public Object ParseStreamMirrors(Object jsn)
        {
            // Same contract as ParseStationsCount: any failure yields null.
            StreamMirrors streamMirrors = null;

            try
            {
                streamMirrors = (StreamMirrors)(fastJSON.JSON.Instance.ToObject((String)jsn, typeof(StreamMirrors)));
            }
            catch (Exception)
            {
            }

            return streamMirrors;
        }

        /// <summary>
        /// Parse Method, called to format some variables of the JSON Object directly
        /// </summary>
        /// <param name="jsn">Json context to parse</param>
        /// <returns>An object that can be parsed by the device handler that will be displayed.</returns>
        public Object Parse(Object jsn)
        {
            // RadioView Server List Result
            RadioViewServerResponse serverResultSet = new RadioViewServerResponse();

            // The response is always returned, even on error. An exception partway through leaves
            // whatever was copied or added so far, so ServerList may be empty or partly filled.
            // Errors are only logged.
            try
            {
                // First get the ResultSet Object as a jData ResultSet.
                ResultSet rs = (ResultSet)(fastJSON.JSON.Instance.ToObject((String)jsn));

                // A JSON null gives a null ResultSet here. Any other non-ResultSet value fails the
                // cast and ends in the catch.
                if (rs != null)
                {
                    serverResultSet.MassRecordingContext    = rs.MassRecordingContext;
                    serverResultSet.MassRecordingTitle      = rs.MassRecordingTitle;
                    serverResultSet.Title                   = rs.Title;
                    serverResultSet.Context                 = rs.Context;
                    serverResultSet.TotalStationsCount      = rs.TotalStationsCount;
                    serverResultSet.FilterStationsCount     = rs.FilterStationsCount;

                    // Only an empty MassRecordingContext falls back to Context. A null one stays
                    // null.
                    if (serverResultSet.MassRecordingContext == String.Empty)
                    {
                        serverResultSet.MassRecordingContext = serverResultSet.Context;
                    }

                    //Data is a generic objects list. It may contain different type of items.
                    foreach (object objItem in rs.Data)
                    {
                        // Create the content for the portable device
                        // --> Create a RTListXXX item (Label, Static or Server )
                        if (objItem is Station)
                        {
                            // Station becomes a server row and Static a static row. Genre, Label,
                            // Country and Artist all become label rows. Elements of any other type
                            // are dropped.
                            serverResultSet.ServerList.Add(new RTListServerItem(objItem as Station));
                        }
                        else if (objItem is Genre)
                        {
                            serverResultSet.ServerList.Add(new RTListLabelItem(objItem as Genre));
                        }
                        else if (objItem is Label)
                        {
                            serverResultSet.ServerList.Add(new RTListLabelItem(objItem as Label));
                        }
                        else if (objItem is Country)
                        {
                            serverResultSet.ServerList.Add(new RTListLabelItem(objItem as Country));
                        }
                        else if (objItem is Artist)
                        {
                            serverResultSet.ServerList.Add(new RTListLabelItem(objItem as Artist));
                        }
                        else if (objItem is Static)
                        {
                            serverResultSet.ServerList.Add(new RTListStaticItem(objItem as Static));
                        }

                        // This runs after every element, not only after a successful add. An
                        // unhandled element therefore sets Context on the previously added item
                        // again, which changes nothing.
                        if (serverResultSet.ServerList.Count > 0)
                        {
                            // the last added item always gets the context of the result set
                            serverResultSet.ServerList[serverResultSet.ServerList.Count -1].Context = serverResultSet.Context;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance().WriteLog(LogLevels.logERROR, "Cannot parse the radio view server response: " + ex.Message);
            }

            return serverResultSet;
        }
    }
}
