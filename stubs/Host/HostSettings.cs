// Native host stand-in: the host's persisted settings, kept as key=value lines in a file.
using System;
using System.Collections.Generic;
using System.IO;

namespace IxroVexHost
{
    /// <summary>
    /// Reads key=value lines, skipping # comments and keyless lines, with a later duplicate key
    /// winning; an unknown key reads as empty; every set rewrites the file, updating existing keys'
    /// lines in place and appending new keys.
    /// </summary>
    public class HostSettings : ManagedInterfaces.ITormeraSettings
    {
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();
        private readonly string path;

        public HostSettings(string path)
        {
            this.path = Path.GetFullPath(path);
            foreach (string line in File.ReadAllLines(this.path))
            {
                int eq = line.IndexOf('=');
                if (eq > 0 && !line.TrimStart().StartsWith("#"))
                {
                    values[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
                }
            }
        }

        public string this[string key]
        {
            get
            {
                string value;
                return values.TryGetValue(key, out value) ? value : string.Empty;
            }
            set
            {
                lock (values)
                {
                    values[key] = value;
                    Save();
                }
            }
        }

        // A path setting, relative to the settings file's folder.
        public string GetPath(string key)
        {
            return Path.Combine(Path.GetDirectoryName(path), this[key]);
        }

        private void Save()
        {
            var lines = new List<string>();
            foreach (string line in File.ReadAllLines(path))
            {
                int eq = line.IndexOf('=');
                string key = eq > 0 && !line.TrimStart().StartsWith("#") ? line.Substring(0, eq).Trim() : null;
                lines.Add(key != null && values.ContainsKey(key) ? key + "=" + values[key] : line);
            }
            foreach (var pair in values)
            {
                if (!lines.Exists(l => l.StartsWith(pair.Key + "=")))
                {
                    lines.Add(pair.Key + "=" + pair.Value);
                }
            }
            File.WriteAllLines(path, lines);
        }
    }
}
