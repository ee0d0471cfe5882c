/*
 * Keeps the list of external media players for the UI, loaded from the MediaPlayers table in the
 * config database and sorted by name. PlayerVM is one row: bindable properties stored by name in
 * its base class, validation for the editor, and Create, Read, Update and Delete against the
 * table. MediaPlayers also owns one shared PlayerVM that Selected, Locate and VersionFix overwrite
 * in place, so a caller holding it sees each later change. VersionFix moves players from the old
 * XML config section into the table when the table is empty, then reloads the list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;

namespace KaraokeShell {
    public class MediaPlayers : ObservableCollection<PlayerVM> {
        /// <summary>
        /// Shared working object. Exists checks its name and key, and VersionFix fills it with each
        /// XML player before inserting it.
        /// </summary>
        public PlayerVM selectedPlayerVM = new PlayerVM();

        public MediaPlayers() {
            // The list is filled from the database during construction, so App.configLibrary must
            // already be usable when this object is created.
            LoadPlayers();
        }

        //It will overwrite on the same object. Single instance!
        public PlayerVM Selected(int index) {
            // Copies the row into the shared object instead of returning the row itself, so edits
            // to the result do not touch the list. An out-of-range index throws from the
            // collection indexer.
            this[index].CopyTo(selectedPlayerVM);
            return selectedPlayerVM;
        }

        //It will overwrite on the same object. Single instance!
        public PlayerVM Locate(string playerName) {
            // A match returns the list item itself, not the shared copy, so edits to it change the
            // list directly. Entities store the player's name or its key, so both match.
            foreach (PlayerVM pl in this) {
                if (pl.Name == playerName || pl.PlayerKey.ToString() == playerName) {
                    return pl;
                }
            }
            // With no match, the shared object is cleared and returned with PlayerKey 0, so the
            // caller gets an empty player rather than null.
            selectedPlayerVM.Empty();
            return selectedPlayerVM;
        }


        public void VersionFix() {
            string description = "";
            // Runs only while the table is empty; any stored player means the import is already
            // done.
            if (this.Count > 0) {
                return;
            }
            try {
                description = "Moving Media players from config file to DB.";
                string xpath = string.Format("/Configuration/MediaPlayer/Player");
                XmlNodeList nodes = App.config.configXml.SelectNodes(xpath);

                foreach (XmlNode node in nodes) {
                    // Each XML player is read into the shared object and inserted by Create, which
                    // also sets its PlayerKey. StartDelay, StartMax and UseBatch default to "0"
                    // when absent.
                    selectedPlayerVM.Name = App.config.GetConfig(node, "@Name", "");
                    selectedPlayerVM.Path = App.config.GetAbsPath(App.config.GetConfig(node, "Path", ""));
                    selectedPlayerVM.MediaTypes = App.config.GetConfig(node, "FileType", "");
                    selectedPlayerVM.CommandLine = App.config.GetConfig(node, "Params", "");
                    selectedPlayerVM.StartDelay = Converter.ConvertToInt(App.config.GetConfig(node, "StartDelay", "0"));
                    selectedPlayerVM.StartMaximized = Converter.ConvertToInt(App.config.GetConfig(node, "StartMax", "0"));
                    selectedPlayerVM.UseBatch = Converter.ConvertToInt(App.config.GetConfig(node, "UseBatch", "0"));
                    selectedPlayerVM.BatchCommands = App.config.GetConfig(node, "Batch", "");

                    selectedPlayerVM.Create();
                }

                xpath = string.Format("/Configuration/MediaPlayer");
                XmlNode nodeToDelete = App.config.configXml.SelectSingleNode(xpath);
                // The XML section is removed only after every player is inserted; if an insert
                // throws, the file keeps it and the import runs again next start while the table
                // is still empty. A config without the section has nothing to remove.
                if (nodeToDelete != null) {
                    nodeToDelete.ParentNode.RemoveChild(nodeToDelete);
                    App.config.configXml.Save(App.config.configFile);
                }
            } catch (Exception ex) {
                App.logWriter.WriteLog(string.Format("Version fix failed @ [{0}], Exception :  {1}", description, ex.Message));
            } finally {
                // Reloads whether the import succeeded or not, so the list shows what the table
                // now holds.
                LoadPlayers();
            }
        }
        public void LoadPlayers() {
            // Cleared first, so each call replaces the list rather than adding to it. If the query
            // fails, the list stays empty.
            Clear();
            if (App.configLibrary.SelectData("SELECT * FROM MediaPlayers ORDER BY Name")) {
                // PlayerVM.Read pulls its columns from the reader's current row, so it is called
                // only while sqReader is positioned on that row.
                while (App.configLibrary.sqReader.Read()) {
                    PlayerVM pvm = new PlayerVM();
                    pvm.Read();
                    Add(pvm);
                }
            }
        }

        public bool Exists() {
            // True if a row with a different PlayerKey already has the shared object's name.
            // Single quotes are doubled for the SQL literal, for example O'Neil becomes O''Neil. A
            // new player with key 0 is compared against rows with any other key.
            return (App.configLibrary.GetCount("SELECT COUNT(*) FROM MediaPlayers WHERE PlayerKey <> {0} AND Name = '{1}'".FormatWith(selectedPlayerVM.PlayerKey, (selectedPlayerVM.Name ?? string.Empty).Replace("'", "''"))) > 0);
        }
    }

    public class PlayerVM : XmlConfigEdit.BindableClass {
        /// <summary>
        /// Resets every property to zero or empty; PlayerKey 0 is what Update takes to mean a
        /// player not yet stored.
        /// </summary>
        public void Empty() {
            PlayerKey = 0;
            Name = string.Empty;
            Path = string.Empty;
            MediaTypes = string.Empty;
            CommandLine = string.Empty;
            StartDelay = 0;
            StartMaximized = 0;
            UseTempFile = 0;
            UseBatch = 0;
            BatchCommands = string.Empty;
            LogPath = string.Empty;
            LogFile = string.Empty;
        }

        /// <summary>
        /// The base CopyTo copies only values that were stored, and a 0 read into a new PlayerVM
        /// is never stored, so the destination is emptied first: no value of the player it held
        /// before is left behind.
        /// </summary>
        public void CopyTo(PlayerVM destination) {
            destination.Empty();
            base.CopyTo(destination);
        }

        #region Properties
        /// <summary>
        /// Each property reads and writes a named slot in BindableClass through Get and Set, so the
        /// string must match the property name.
        /// </summary>
        public int PlayerKey { get { return Get<int>("PlayerKey"); } set { Set(value, "PlayerKey"); } }
        public string Name { get { return Get<string>("Name"); } set { Set(value, "Name"); } }
        public string Path { get { return Get<string>("Path"); } set { Set(value, "Path"); } }
        public string MediaTypes { get { return Get<string>("MediaTypes"); } set { Set(value, "MediaTypes"); } }
        public string CommandLine { get { return Get<string>("CommandLine"); } set { Set(value, "CommandLine"); } }
        public int StartDelay { get { return Get<int>("StartDelay"); } set { Set(value, "StartDelay"); } }
        public int StartMaximized { get { return Get<int>("StartMaximized"); } set { Set(value, "StartMaximized"); } }
        public int UseTempFile { get { return Get<int>("UseTempFile"); } set { Set(value, "UseTempFile"); } }
        public int UseBatch { get { return Get<int>("UseBatch"); } set { Set(value, "UseBatch"); } }
        public string BatchCommands { get { return Get<string>("BatchCommands"); } set { Set(value, "BatchCommands"); } }
        public string LogPath { get { return Get<string>("LogPath"); } set { Set(value, "LogPath"); } }
        public string LogFile { get { return Get<string>("LogFile"); } set { Set(value, "LogFile"); } }


        #endregion


        #region Validation
        /// <summary>
        /// Returns an empty string for a valid property and a message otherwise. Properties without
        /// a case, such as Path, always pass, and a StartDelay of 0 passes; only negative values
        /// fail.
        /// </summary>
        public override string VerifyPropertyError(string propertyName) {
            string valResult = string.Empty;

            switch (propertyName) {
                case "Name":
                    if (string.IsNullOrEmpty(Name)) {
                        valResult = "Please enter player name";
                    }
                    break;
                case "MediaTypes":
                    if (string.IsNullOrEmpty(MediaTypes)) {
                        valResult = "Specify file extentions or domain";
                    }
                    break;
                case "CommandLine":
                    if (string.IsNullOrEmpty(CommandLine)) {
                        valResult = "Specify command line parameters";
                    }
                    break;
                case "StartDelay":
                    if (StartDelay < 0) {
                        valResult = "Start delay must be greater then 0";
                    }
                    break;
            }

            return valResult;
        }
        #endregion

        #region DB methods
        /// <summary>
        /// Text columns go through AddText and numeric ones through AddRaw. The key returned by
        /// InsertData is stored in PlayerKey and also returned.
        /// </summary>
        public int Create() {
            DBInsertBuilder theBuilder = new DBInsertBuilder("MediaPlayers");
            theBuilder.AddText("Name", Name);
            theBuilder.AddText("Path", Path);
            theBuilder.AddText("MediaTypes", MediaTypes);
            theBuilder.AddText("CommandLine", CommandLine);
            theBuilder.AddRaw("StartDelay", StartDelay.ToString());
            theBuilder.AddRaw("StartMaximized", StartMaximized.ToString());
            theBuilder.AddRaw("UseTempFile", UseTempFile.ToString());
            theBuilder.AddRaw("UseBatch", UseBatch.ToString());
            theBuilder.AddText("BatchCommands", BatchCommands);
            theBuilder.AddText("LogPath", LogPath);
            theBuilder.AddText("LogFile", LogFile);

            PlayerKey = (int)App.configLibrary.InsertData(theBuilder.GetQuery());

            return PlayerKey;
        }

        public void Read() {
            PlayerKey = App.configLibrary.GetInt("PlayerKey");
            Name = App.configLibrary.GetString("Name");
            // The stored path may be relative to the program folder, since Update strips that
            // prefix; GetAbsPath turns it back into a full path on read.
            Path = App.config.GetAbsPath(App.configLibrary.GetString("Path"));
            MediaTypes = App.configLibrary.GetString("MediaTypes");
            CommandLine = App.configLibrary.GetString("CommandLine");
            StartDelay = App.configLibrary.GetInt("StartDelay");
            StartMaximized = App.configLibrary.GetInt("StartMaximized");
            UseTempFile = App.configLibrary.GetInt("UseTempFile");
            UseBatch = App.configLibrary.GetInt("UseBatch");
            BatchCommands = App.configLibrary.GetString("BatchCommands");
            LogPath = App.configLibrary.GetString("LogPath");
            LogFile = App.configLibrary.GetString("LogFile");
        }

        public void Update() {
            // Paths under the program folder are stored relative and the property itself is
            // changed. For example, with exePath C:\App\ and Path C:\App\players\x.exe, the stored
            // value becomes players\x.exe; the prefix match ignores case.
            string dirName = System.IO.Path.GetDirectoryName(Path);
            if (dirName.IndexOf(App.config.exePath, StringComparison.OrdinalIgnoreCase) == 0) {
                Path = Path.Substring(App.config.exePath.Length);
            }
            // A player never saved (key 0) is inserted instead, and Create assigns its key.
            if (PlayerKey == 0) {
                Create();
            } else {
                DBUpdateBuilder theBuilder = new DBUpdateBuilder("MediaPlayers");
                theBuilder.AddText("Name", Name);
                theBuilder.AddText("Path", Path);
                theBuilder.AddText("MediaTypes", MediaTypes);
                theBuilder.AddText("CommandLine", CommandLine);
                theBuilder.AddRaw("StartDelay", StartDelay.ToString());
                theBuilder.AddRaw("StartMaximized", StartMaximized.ToString());
                theBuilder.AddRaw("UseTempFile", UseTempFile.ToString());
                theBuilder.AddRaw("UseBatch", UseBatch.ToString());
                theBuilder.AddText("BatchCommands", BatchCommands);
                theBuilder.AddKey("PlayerKey", PlayerKey.ToString());
                theBuilder.AddText("LogPath", LogPath);
                theBuilder.AddText("LogFile", LogFile);
                App.configLibrary.ExecuteData(theBuilder.GetQuery(false));
            }
        }

        public void Delete() {
            // Removes only the row with this PlayerKey; this object and the MediaPlayers list are
            // left as they are.
            App.configLibrary.ExecuteData("DELETE FROM MediaPlayers WHERE PlayerKey = {0}".FormatWith(PlayerKey));
        }
        #endregion

    }
}
