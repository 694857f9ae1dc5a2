/*
 * Keeps settings objects in one JSON file that maps each settings name to a JSON object, and holds
 * the parsed objects in memory. Reads deserialize a new instance from the stored JObject. Saves
 * and removals update the dictionary, rewrite the whole file, then raise SettingsChanged for the
 * affected types. A FileSystemWatcher on the file triggers a reload, and this object's own writes
 * turn the watcher off while they run. The dictionary is shared with the watcher callback and is
 * locked on itself.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using NLog;
using VelnoRa.Common.IO;

namespace VelnoRa.Common.Settings
{
    public sealed class JsonFileSettingsManager : ISettingsManager
    {
        public event EventHandler<SettingsChangedEventArgs> SettingsChanged = delegate { };

        private readonly string filePath;
        private readonly IFileSystem fileSystem;
        private readonly ILogger log;
        private readonly Dictionary<string, JObject> allSettings;
        private readonly FileSystemWatcher fileSystemWatcher;

        public JsonFileSettingsManager(string filePath, IFileSystem fileSystem, ILogger log)
        {
            if (filePath == null)
                throw new ArgumentNullException("filePath");
            if (fileSystem == null)
                throw new ArgumentNullException("fileSystem");
            if (log == null)
                throw new ArgumentNullException("log");
            this.filePath = filePath;
            this.fileSystem = fileSystem;
            this.log = log;

            // The directory is created up front because FileSystemWatcher needs an existing
            // directory to watch.
            var directoryPath = fileSystem.GetDirectoryName(filePath);
            if (directoryPath == null)
                throw new ArgumentException("Could not detect directory from the path \"" + filePath + "\"", "filePath");
            DirectoryInfo directoryInfo;
            fileSystem.TryCreateDirectory(directoryPath, out directoryInfo);
            var fileName = fileSystem.GetFileName(filePath);
            if (fileName == null)
                throw new ArgumentException("Could not detect file name from the path \"" + filePath + "\"", "filePath");
            this.allSettings = new Dictionary<string, JObject>();
            // If the file is missing or fails to parse, the dictionary stays empty, and
            // GetSettings returns new default instances until something is saved.
            if (!this.LoadAllSettings())
                log.Warn("All settings will have default values.");

            this.fileSystemWatcher = new FileSystemWatcher(directoryPath, fileName);
            this.fileSystemWatcher.Changed += this.FileSystemWatcherOnChanged;
            this.fileSystemWatcher.EnableRaisingEvents = true;
        }

        public bool TryGetSettings(Type settingsType, out object settings)
        {
            JObject settingsJObject;
            // Each call deserializes a fresh object, so changing the returned instance does not
            // alter stored settings until it is saved. The dictionary is locked against the
            // watcher's reload on another thread.
            lock (this.allSettings)
                if (!this.allSettings.TryGetValue(GetSettingsName(settingsType), out settingsJObject))
                {
                    settings = null;
                    return false;
                }
            settings = settingsJObject.ToObject(settingsType);
            return true;
        }

        public object GetSettings(Type settingsType)
        {
            JObject settingsJObject;
            // A missing entry yields a new instance from the parameterless constructor rather than
            // null. The type must have such a constructor, or Activator throws.
            lock (this.allSettings)
                return !this.allSettings.TryGetValue(GetSettingsName(settingsType), out settingsJObject)
                    ? Activator.CreateInstance(settingsType)
                    : settingsJObject.ToObject(settingsType);
        }

        public void RemoveSettings(Type settingsType)
        {
            // Removing an absent entry does nothing: no write and no event.
            lock (this.allSettings)
                if (!this.allSettings.Remove(GetSettingsName(settingsType)))
                    return;
            this.SaveAllSettings();
            this.OnSettingsChanged(new[] { settingsType });
        }

        public void SaveSettings(IReadOnlyCollection<ISettings> settingsToSave)
        {
            var changedTypes = new List<Type>();
            // Null properties are left out and enums are written as names, so an entry holds only
            // the values that were set.
            var serializer = new JsonSerializer { NullValueHandling = NullValueHandling.Ignore };
            serializer.Converters.Add(new StringEnumConverter());
            foreach (var settings in settingsToSave)
            {
                var settingsType = settings.GetType();
                changedTypes.Add(settingsType);
                // Each object replaces the whole entry for its name rather than merging into it.
                // The file is written once after the loop, not once per object.
                lock (this.allSettings)
                    this.allSettings[GetSettingsName(settingsType)] = JObject.FromObject(settings, serializer);
            }
            this.SaveAllSettings();
            this.OnSettingsChanged(changedTypes);
        }

        public void Dispose()
        {
            this.fileSystemWatcher.Changed -= this.FileSystemWatcherOnChanged;
            this.fileSystemWatcher.Dispose();
        }

        private bool LoadAllSettings()
        {
            var newAllSettings = this.LoadSettingsFromFile();
            if (newAllSettings == null)
                return false;

            // Clearing only after a successful parse keeps the previous values when the file is
            // bad. Readers on other threads wait for the refill.
            lock (this.allSettings)
            {
                this.allSettings.Clear();
                foreach (var kvp in newAllSettings)
                    this.allSettings[kvp.Key] = kvp.Value;
            }
            return true;
        }

        private Dictionary<string, JObject> LoadSettingsFromFile()
        {
            if (this.fileSystem.FileExists(this.filePath))
            {
                try
                {
                    // A file whose JSON is null yields null here, and LoadAllSettings treats that
                    // the same as a parse failure.
                    var settings = JsonConvert.DeserializeObject<Dictionary<string, JObject>>(this.fileSystem.TryReadAllText(this.filePath), GetSerializerSettings());
                    if (settings == null)
                        this.log.Warn("No settings found in the file [{0}].", this.filePath);
                    else
                        this.log.Info("Settings loaded from the file [{0}].", this.filePath);
                    return settings;
                }
                catch (Exception ex)
                {
                    this.log.Error(ex, "Failed to load settings from the file [{0}].", this.filePath);
                }
            }
            else
                this.log.Warn("File [{0}] is missing.", this.filePath);
            return null;
        }

        private void SaveAllSettings()
        {
            try
            {
                // The JSON is written to a temporary file, which is then copied over the target
                // and deleted in the finally block whether or not the copy worked.
                var tempFilePath = this.fileSystem.GetTempFileName();
                // Events are turned off before writing so this object's own write does not start a
                // reload. The finally block turns them back on even if serialization or writing
                // throws.
                this.fileSystemWatcher.EnableRaisingEvents = false;
                try
                {
                    string json;
                    lock (this.allSettings)
                        json = JsonConvert.SerializeObject(this.allSettings, GetSerializerSettings());
                    this.fileSystem.TryWriteAllText(tempFilePath, json);
                    this.fileSystem.TryCopyFile(tempFilePath, this.filePath, true);
                }
                finally
                {
                    this.fileSystemWatcher.EnableRaisingEvents = true;
                    this.fileSystem.TryDeleteFile(tempFilePath);
                }
            }
            catch (Exception ex)
            {
                // Save failures are logged and swallowed, so SaveSettings and RemoveSettings still
                // raise SettingsChanged for changes that are in memory but may not be on disk.
                this.log.Error(ex, "Failed to save settings to the file [{0}].", this.filePath);
            }
        }

        private void OnSettingsChanged(IEnumerable<Type> changedTypes)
        {
            this.SettingsChanged(this, new SettingsChangedEventArgs(changedTypes));
        }

        /// <summary>
        /// This is an async void handler, so it catches exceptions itself and none escapes to the
        /// watcher's thread.
        /// </summary>
        private async void FileSystemWatcherOnChanged(object sender, FileSystemEventArgs fileSystemEventArgs)
        {
            this.log.Debug("Settings file changed, reloading settings");
            try
            {
                // If the file stays locked through the wait, this change is skipped and the
                // in-memory settings stay as they were.
                if (!await this.fileSystem.WaitForFileUnlock(this.filePath, 10))
                {
                    this.log.Warn("Settings file is locked");
                    return;
                }
                // A successful reload raises the event with null types, which
                // SettingsChangedEventArgs reports as every type changed, because the reload does
                // not work out which entries differ.
                if (!this.LoadAllSettings())
                {
                    this.log.Warn("Restoring current settings.");
                    this.SaveAllSettings();
                }
                else
                    this.OnSettingsChanged(null);
            }
            catch (Exception ex)
            {
                this.log.Error(ex, "Failed to handle settings file change");
            }
        }

        private static JsonSerializerSettings GetSerializerSettings()
        {
            return new JsonSerializerSettings
            {
                Formatting = Formatting.Indented,
                Converters = { new StringEnumConverter() }
            };
        }

        /// <summary>
        /// Example: a class MailSettings marked [SettingsName("Mail")] is stored under "Mail", and
        /// under "MailSettings" without the attribute. The attribute is not looked up on base
        /// classes.
        /// </summary>
        private static string GetSettingsName(Type settingsType)
        {
            return settingsType.GetCustomAttribute<SettingsNameAttribute>(false)?.Name ?? settingsType.Name;
        }
    }
}
