/*
 * Holds user settings as a lazily loaded singleton that is written and read as XML. The two
 * dictionaries are left out of the XML and mirrored into string sets of key#value entries: Save
 * flattens them into the sets before writing, and Load splits the sets back after reading. When
 * the main file is missing, Load falls back to a local copy and rewrites it to the main path.
 */
using AbCommons.Helper;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Windows;
using System.Xml.Serialization;

namespace JetDrive.Model {
    public class Settings {
        [XmlIgnore]
        public int daysLeft;
        public int autodefragType;

        /// <summary>
        /// Persisted only through firstStart_intern; lastSaved works the same way with
        /// lastSaved_intern.
        /// </summary>
        [XmlIgnore]
        public Dictionary<string, string> firstStart = new Dictionary<string, string>();

        [XmlIgnore]
        public Dictionary<string, string> lastSaved = new Dictionary<string, string>();

        /// <summary>
        /// Each entry is key#value, so key C: with value 5 is stored as C:#5.
        /// </summary>
        public HashSet<string> firstStart_intern = new HashSet<string>();
        public HashSet<string> lastSaved_intern = new HashSet<string>();

        public HashSet<string> autodefrag = new HashSet<string>();
        public bool checkForUpdatesOnStart = true;
        public bool shutdownafterfinished;
        private int _MaxDefragmentationTime;
        private static Settings _settings;

        public Settings() {

        }

        /// <summary>
        /// First access loads from disk; if nothing can be read, a default Settings is created and
        /// cached.
        /// </summary>
        [IgnoreDataMember]
        public static Settings Instance {
            get {
                if (_settings == null) {
                    _settings = Load();
                    if (_settings == null) {
                        _settings = new Settings();
                    }

                }


                return _settings;

            }
        }

        public string Language { get; set; }

        public Point lastWindowPos { get; set; }

        /// <summary>
        /// Zero, the unset default, reads as 24, so a stored 0 cannot be read back; the XML holds
        /// this property, so a file saved before any set holds 24.
        /// </summary>
        public int MaxDefragmentationTime {
            get {
                if (_MaxDefragmentationTime == 0)
                    return 24;
                else
                    return _MaxDefragmentationTime;
            }
            set {
                _MaxDefragmentationTime = value;
            }
        }

        /// <summary>
        /// Rebuilds both sets from the dictionaries before writing, so entries removed from a
        /// dictionary disappear from the file.
        /// </summary>
        public void Save() {
            _settings.firstStart_intern.Clear();
            foreach (KeyValuePair<string, string> entry in this.firstStart) {
                _settings.firstStart_intern.Add(entry.Key + "#" + entry.Value);
            }

            _settings.lastSaved_intern.Clear();
            foreach (KeyValuePair<string, string> entry in this.lastSaved) {
                _settings.lastSaved_intern.Add(entry.Key + "#" + entry.Value);
            }

            if (_settings != null) {
                SerializationHelper.XmlSerializeToFile(_settings, ApplicationHelper.GetApplicationJsonSettingsPath(App.GetAppInformation()));
            }
        }

        /// <summary>
        /// Reads the main settings file. If it is absent, Settings.xml in local app data is written
        /// to the main path and read from there. Returns null when neither file exists.
        /// </summary>
        private static Settings Load() {
            string jsonFilepath = ApplicationHelper.GetApplicationJsonSettingsPath(App.GetAppInformation());
            if (System.IO.File.Exists(jsonFilepath)) {
                Settings newsetting = SerializationHelper.XmlDeserializeFromFile<Settings>(ApplicationHelper.GetApplicationJsonSettingsPath(App.GetAppInformation()));
                if (newsetting != null) {
                    if (newsetting.lastSaved_intern != null && newsetting.lastSaved_intern.Count > 0) {
                        // Split keeps parts 0 and 1: an entry without # throws and is skipped, a
                        // repeated key throws on Add so only the first is kept, and a value
                        // containing another # is cut there.
                        foreach (string entry in newsetting.lastSaved_intern) {
                            try {
                                newsetting.lastSaved.Add(entry.Split('#')[0], entry.Split('#')[1]);
                            } catch (Exception) {
                                continue;
                            }
                        }
                    }

                    if (newsetting.firstStart_intern != null && newsetting.firstStart_intern.Count > 0) {
                        foreach (string entry in newsetting.firstStart_intern) {
                            try {
                                newsetting.firstStart.Add(entry.Split('#')[0], entry.Split('#')[1]);
                            } catch (Exception) {
                                continue;
                            }
                        }
                    }
                }

                return newsetting;
            } else {
                string pathToBackup = Path.Combine(ApplicationHelper.GetApplicationLocalAppDataPath(App.GetAppInformation()), "Settings.xml");
                if (System.IO.File.Exists(pathToBackup)) {
                    Settings backup = SerializationHelper.XmlDeserializeFromFile<Settings>(pathToBackup);
                    if (backup != null) {
                        // Written with its sets as they are and read back, which fills the
                        // dictionaries that Save writes the sets from.
                        SerializationHelper.XmlSerializeToFile(backup, jsonFilepath);
                        if (System.IO.File.Exists(jsonFilepath)) {
                            // The recursive call finds the main file and takes the first branch,
                            // which unpacks the sets.
                            return Load();
                        }
                    }

                    // Reached when the copy could not be written to the main path; its
                    // dictionaries are then still empty.
                    return backup;
                }
            }

            return null;
        }
    }
}
