/*
 * Loads key-value debug overrides once, from debug_settings.txt in the user's Personal folder, the
 * first time the class is used. Lookups fall back to the caller's default when a key is absent. A
 * missing file leaves every lookup returning its default.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace IxroVex.Utils
{
    public class DebugSettings
    {
        private static Dictionary<string, string> keyValueMap;

        static DebugSettings()
        {
            keyValueMap = new Dictionary<string, string>();

            var log = log4net.LogManager.GetLogger("DebugSettings");

            var documentsDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            var filepath = Path.Combine(documentsDirectory, "debug_settings.txt");
            if (File.Exists(filepath))
            {
                log.Info("Loading debug settings from: " + filepath);

                var keyValueLines = File.ReadAllLines(filepath);
                foreach (var line in keyValueLines)
                {
                    // A line is a comment only when # is its first character. Every other
                    // non-blank line must split on '=' into exactly two parts, so a value
                    // containing '=' is rejected. Keys and values are not trimmed, so "a = 1"
                    // stores key "a ". A repeated key keeps its last value.
                    if(!string.IsNullOrEmpty(line.Trim()) && !line.StartsWith("#"))
                    {
                        var keyValue = line.Split('=');
                        if (keyValue.Length == 2)
                        {
                            var key = keyValue[0];
                            var value = keyValue[1];
                            keyValueMap[key] = value;
                        }
                        else
                        {
                            log.Warn("Failed to parse line: " + line);
                        }
                    }
                }
            }
            else
            {
                log.Info("No debug settings file found at: " + filepath);
            }
        }

        public static string GetString(string key, string defaultValue)
        {
            if (keyValueMap.ContainsKey(key))
            {
                return keyValueMap[key];
            }
            return defaultValue;
        }

        public static int GetInt(string key, int defaultValue)
        {
            if (keyValueMap.ContainsKey(key))
            {
                var valueStr = keyValueMap[key];
                int result;
                // A value that does not parse as an int yields the default, just as a missing key
                // does.
                if (int.TryParse(valueStr, out result))
                {
                    return result;
                }
            }
            return defaultValue;
        }
    }
}
