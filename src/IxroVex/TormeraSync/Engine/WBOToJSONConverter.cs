/*
 * Serializes a WeaveBasicObject, or a list of them, with fastJSON and parses JSON back into a
 * list. Serialization takes the shared instance's Guid and dataset settings but this converter's
 * own choice about null values. ConvertBack always returns a list, which is empty when parsing
 * fails.
 */
using System;
using System.Collections.Generic;
using fastJSON;
using System.Collections;


namespace IxroVex.TormeraSync.Engine
{
    public class WBOToJSONConverter
    {
        /// <summary>
        /// The constructor always overwrites this initial value with its argument.
        /// </summary>
        bool _serializeNullValues = JSON.Instance.SerializeNullValues;

        public WBOToJSONConverter(bool serializeNullValues)
        {
            _serializeNullValues = serializeNullValues;
        }

        public string Convert(WeaveBasicObject wbo)
        {
            return JSON.Instance.ToJSON(wbo,
                false,
                JSON.Instance.UseFastGuid,
                JSON.Instance.UseOptimizedDatasetSchema,
                _serializeNullValues);
        }

        public string Convert(List<WeaveBasicObject> wboList)
        {
            return JSON.Instance.ToJSON(wboList,
                false,
                JSON.Instance.UseFastGuid,
                JSON.Instance.UseOptimizedDatasetSchema,
                _serializeNullValues);
        }

        public List<WeaveBasicObject> ConvertBack(string jsonString)
        {

            List<WeaveBasicObject> wboLst = new List<WeaveBasicObject>();

            try
            {
                // The requested type is WeaveBasicObject, but the code also accepts an ArrayList
                // result and handles both shapes.
                Object wbo = JSON.Instance.ToObject(jsonString, typeof(WeaveBasicObject));

                if (wbo != null)
                {
                    if (wbo is WeaveBasicObject)
                    {
                        wboLst.Add(wbo as WeaveBasicObject);
                    }
                    else if (wbo is ArrayList)
                    {
                        ArrayList wboList = wbo as ArrayList;

                        // Null entries are skipped; an entry of any other type throws inside the
                        // loop, and the catch then returns the items collected so far.
                        foreach (WeaveBasicObject wboItem in wboList)
                        {
                            if (wboItem != null)
                            {
                                wboLst.Add(wboItem);
                            }
                        }
                    }
                }

            }
            catch (Exception)
            {
                
            }

            return wboLst;

        }
    }
}
