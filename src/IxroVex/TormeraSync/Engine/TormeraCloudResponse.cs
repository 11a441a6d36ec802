/*
 * Wraps a JSON reply as a dictionary and exposes its modified timestamp, its success entries and
 * an error flag. Modified and Success each read their key once, keep the result in a field and
 * remove the key, so later reads return the kept value. Error is true whenever the dictionary is
 * empty, including after a failed parse.
 */
using System;
using System.Collections.Generic;
using fastJSON;
using System.Globalization;

namespace IxroVex.TormeraSync.Engine
{
    public class TormeraCloudResponse
    {
        private Dictionary<string, object> response = new Dictionary<string, object>();
        private double modified = double.NaN;
        List<string> success = new List<string>();

        public TormeraCloudResponse(string jsonString)
        {
            try
            {
                // A parse exception, or JSON that is not an object, leaves the empty dictionary in
                // place, which Error then reports as true.
                Dictionary<string, object> response = JSON.Instance.Parse(jsonString) as Dictionary<string, object>;
                if (response != null)
                {
                    this.response = response;
                }
            }
            catch (Exception)
            {
            }
        }

        public double Modified
        {
            get
            {
                if (this.response.ContainsKey("modified"))
                {
                    try
                    {
                        // The value must be a string: "1234.5" parses to 1234.5 under the
                        // invariant culture, while a number or malformed text leaves NaN.
                        modified = Double.Parse(this.response["modified"] as string, CultureInfo.InvariantCulture);
                    }
                    catch (Exception)
                    {
                    }
                    // Removing the key makes the parse happen only once. Error counts the
                    // remaining keys, so read Error before these properties when they may be the
                    // only keys present.
                    this.response.Remove("modified");
                }

                return modified;
            }
        }

        public List<string> Success
        {
            get
            {
                if (this.response.ContainsKey("success"))
                {
                    try
                    {
                        // Items are appended to the kept list; a value that is not an array, or an
                        // item that is not a string, ends the loop and keeps whatever was added
                        // before.
                        foreach (string successItem in this.response["success"] as System.Collections.ArrayList)
                        {
                            success.Add(successItem);
                        }
                        
                    }
                    catch (Exception)
                    {
                    }

                    this.response.Remove("success");
                }

                return success;
            }
        }

        public bool Error
        {
            get
            {
                return this.response.Count == 0;
            }
        }
    }
}
