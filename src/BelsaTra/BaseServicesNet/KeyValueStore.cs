/*
 * Keeps string settings in a dictionary and mirrors them to an XML file. The single instance loads
 * the file once, when the class is first used, and each SetValue rewrites the whole file while
 * holding the dictionary's lock. A missing or unreadable file leaves the store empty, and a failed
 * write is only logged, so the change then lives in memory alone.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using BelsaTra.Utils;

namespace BelsaTra.BaseServicesNet
{
    /// <summary>
    /// Persistent key/value settings of the application, kept in an XML file in the user's application data folder.
    /// </summary>
    public class KeyValueStore
    {
        private static readonly KeyValueStore instance = new KeyValueStore(
            Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Tormera"), "KeyValueStore.xml"));

        private readonly string storePath;
        /// <summary>
        /// Written under a lock on itself in SetValue; Save enumerates it only from inside that
        /// lock.
        /// </summary>
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();

        private KeyValueStore(string storePath)
        {
            this.storePath = storePath;
            Load();
        }

        public static KeyValueStore Instance
        {
            get { return instance; }
        }

        public void SetValue(string key, string value)
        {
            lock (values)
            {
                values[key] = value;
                // Every change rewrites the full file, and doing so inside the lock keeps the
                // enumeration in Save from seeing a concurrent change.
                Save();
            }
        }

        private void Load()
        {
            try
            {
                if (!File.Exists(storePath))
                {
                    return;
                }
                // Each entry element becomes one pair keyed by its key attribute; a repeated key
                // keeps the last value read.
                foreach (XElement entry in XDocument.Load(storePath).Root.Elements("entry"))
                {
                    values[(string)entry.Attribute("key")] = entry.Value;
                }
            }
            catch (Exception ex)
            {
                Logger.Instance().WriteLog(LogLevels.WARNING, string.Format("KeyValueStore: {0} not readable: {1}", storePath, ex.Message));
            }
        }

        private void Save()
        {
            XElement root = new XElement("keyvaluestore");
            foreach (KeyValuePair<string, string> pair in values)
            {
                // A null value is stored as empty text, so after a reload it comes back as an
                // empty string.
                root.Add(new XElement("entry", new XAttribute("key", pair.Key), pair.Value ?? string.Empty));
            }

            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(storePath));
                // Writing goes to a temporary file first, so a failure while serializing leaves
                // the previous file as it was.
                string tempPath = storePath + ".tmp";
                new XDocument(root).Save(tempPath);
                if (File.Exists(storePath))
                {
                    // File.Move does not replace an existing target, so the old file is removed
                    // before the temporary one takes its name.
                    File.Delete(storePath);
                }
                File.Move(tempPath, storePath);
            }
            catch (Exception ex)
            {
                Logger.Instance().WriteLog(LogLevels.Error, string.Format("KeyValueStore: {0} not writable: {1}", storePath, ex.Message));
            }
        }
    }
}
