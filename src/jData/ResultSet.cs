using System.Collections.Generic;

namespace jData
{
    /// <summary>
    /// Answer of a radio or podcast view request: a titled list of stations, podcasts, labels, ...
    /// </summary>
    public class ResultSet
    {
        /// <summary>
        /// MassRecordingTitle value that says "this view offers no mass recording".
        /// </summary>
        public static string NotSetTitle = "NOT_SET";

        public string Title;
        public string Context;
        public string MassRecordingTitle;
        public string MassRecordingContext;
        public int TotalStationsCount;
        public int FilterStationsCount;
        public int TotalCount;
        public List<object> Data = new List<object>();
    }
}
