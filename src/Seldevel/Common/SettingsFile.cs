/*
 * Stores a fixed set of settings groups in one JSON file, where each top-level key is a group name
 * and each value is that group's serialized dictionary of names and strings. Every file access
 * runs under a named system semaphore derived from the file path, so instances in different
 * processes that point at the same file take turns. The constructor makes sure the file exists.
 * Load updates the supplied group objects in place and reports collected problems through
 * ParsingExceptionsOccured. Save rewrites the whole file from the groups' current values.
 */
using CoreLib;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;

namespace Seldevel.Common
{
    public class SettingsFile
    {
        static SettingsFile()
        {
            DefaultFileName = "GlobalSettings.json";
        }

        /// <summary>
        /// Milliseconds that lockFile waits for the semaphore before throwing FileLockException.
        /// </summary>
        public const int FILE_LOCK_WAIT_TIME = 10000;
        public const string SETTING_FILE_SEMAPHORE_NAME = "FILE_CONCURRENCY_CHECK_";

        public string DirectoryPath { get; private set; }
        public string FileName { get; private set; }
        public string FilePath { get { return System.IO.Path.Combine(DirectoryPath, FileName); } }
        public static string DefaultFileName { get; private set; }

        public event Action<XmlFileQueue[]> ParsingExceptionsOccured;

        public IEnumerable<SerializableSettings> SettingsGroups { get; private set; }

        /// <summary>
        /// The same path always yields the same name, which is what lets separate instances share
        /// one lock.
        /// </summary>
        private string SemaphoreName { get { return SETTING_FILE_SEMAPHORE_NAME + Convert.ToBase64String(Encoding.UTF8.GetBytes(FilePath)); } }

        private SerializableSettings[] _settingsGroups;

        public SettingsFile(string directoryPath, string fileName, params SerializableSettings[] settingsGroups)
        {
            Init(settingsGroups, fileName, directoryPath);
        }

        private void lockFile(Action protectedCode)
        {
            // pokusaj doci do semafora
            Semaphore fileConcurrencySemaphore;
            // If no semaphore exists yet, one is created with an initial and maximum count of one,
            // so it acts as an exclusive lock for everyone using the same name.
            if (!Semaphore.TryOpenExisting(this.SemaphoreName, out fileConcurrencySemaphore))
            {
                // ne postoji semafor; stvori ga
                fileConcurrencySemaphore = new Semaphore(1, 1, this.SemaphoreName);
            }

            // cekaj da se semafor oslobodi
            bool didGetSemaphore = fileConcurrencySemaphore.WaitOne(FILE_LOCK_WAIT_TIME);
            if (!didGetSemaphore)
                throw new FileLockException($"Could not access file {FilePath}, since it is possibly used by an inaccessible resource");

            // Release sits in finally so that an action which throws still frees the lock for the
            // next waiter.
            try { protectedCode(); }
            finally
            {
                fileConcurrencySemaphore.Release();
            }
        }
        private void Init(IList<SerializableSettings> settingsGroups, string fileName, string directoryPath)
        {
            _settingsGroups = settingsGroups.ToArray();
            this.SettingsGroups = settingsGroups.ToArray();
            this.FileName = fileName;
            this.DirectoryPath = directoryPath;

            if (!System.IO.File.Exists(FilePath))
                this.lockFile(() =>
                {
                    // The file is checked again inside the lock because another holder may have
                    // created and written it after the first check, and CreateText would truncate
                    // that content.
                    if (!System.IO.File.Exists(FilePath))
                        System.IO.File.CreateText(FilePath).Dispose();
                });
        }

        public void Load()
        {
            string serializedSettings = "";
            this.lockFile(() => { serializedSettings = System.IO.File.ReadAllText(FilePath); });

            List<XmlFileQueue> listOfExceptions = new List<XmlFileQueue>();
            Dictionary<string, Dictionary<string, string>> dictSettings;
            // An empty file deserializes to null, which is treated as having no stored groups, so
            // every group keeps its in-memory values.
            try { dictSettings = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, string>>>(serializedSettings) ?? new Dictionary<string, Dictionary<string, string>>(); }
            catch (JsonException x)
            {
                // Malformed JSON is reported through the event rather than rethrown, and every
                // group keeps its current values.
                dictSettings = new Dictionary<string, Dictionary<string, string>>();
                listOfExceptions.Add(new XmlFileQueue(x, "Never raised", "Bad serialization data", "Check formatting"));
            }


            for (int i = 0; i < _settingsGroups.Length; i++)
            {
                SerializableSettings settingsGroup = _settingsGroups[i];

                Dictionary<string, string> dict;

                // Groups absent from the file are left as they are, and no problem is recorded for
                // them.
                if (dictSettings.TryGetValue(settingsGroup.GroupName, out dict))
                {
                    XmlFileQueue[] listOfF;
                    SerializableSettings.DeserializeInto(settingsGroup, dict, out listOfF);

                    listOfExceptions.AddRange(listOfF);
                }

                //else we just use orijinal

            }


            if (listOfExceptions.Count > 0)
                if (ParsingExceptionsOccured != null)
                    ParsingExceptionsOccured(listOfExceptions.ToArray());
        }

        /// <summary>
        /// Saves settings to file
        /// </summary>
        public void Save()
        {
            Dictionary<string, Dictionary<string, string>> data = new Dictionary<string, Dictionary<string, string>>();

            for (int i = 0; i < _settingsGroups.Length; i++)
            {
                var settingsGroup = _settingsGroups[i];
                // Add throws if two groups share a GroupName, because each name becomes one
                // top-level key.
                data.Add(settingsGroup.GroupName, settingsGroup.Serialize());
            }

            var settingsString = Newtonsoft.Json.JsonConvert.SerializeObject(data, Newtonsoft.Json.Formatting.Indented);

            // Only the write is locked; the serialization above runs before the semaphore is
            // taken.
            this.lockFile(() => { System.IO.File.WriteAllText(FilePath, settingsString); });
        }
    }
}
