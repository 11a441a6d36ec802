/*
 * A plain data record holding an id, a modified value, a sort index and a payload.
 */
using System;

namespace IxroVex.TormeraSync.Engine
{
    public class WeaveBasicObject
    {
        /// <summary>
        /// Defaults are empty strings, NaN for modified and -1 for sortindex.
        /// </summary>
        public WeaveBasicObject()
        {
            this.id = string.Empty;
            this.modified = Double.NaN;
            this.payload = string.Empty;
            this.sortindex = -1;
        }
        /// <summary>
        /// Unlike the parameterless constructor, this one and the next leave modified and sortindex
        /// at 0 and any unset string null.
        /// </summary>
        public WeaveBasicObject(string id)
        {
            this.id = id;
        }
        public WeaveBasicObject(string id, string payload)
        {
            this.id = id;
            this.payload = payload;
        }

        public string id { get; set; }
        public double modified { get; set; }
        public Int32 sortindex { get; set; }
        public string payload { get; set; }
    }

}
