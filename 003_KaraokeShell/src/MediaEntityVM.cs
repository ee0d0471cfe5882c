/*
 * Holds one row of the Entity table as a bindable view-model and moves it between the data reader,
 * the UI and the database. Each property stores its value through the base class Get/Set. When a
 * library is loaded, OnPropertyChanged derives the transliterated names and the sort key as the
 * name or artist changes. Read fills the object from the reader's current row. Create inserts a
 * row and keeps the returned key, and Update writes the editable columns back, or falls to Create
 * while entityKey is 0. CopyToLibrary places a media file under the library's Files folder and
 * points mediaPath at the copy.
 */
using System;
using System.Data.Common;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;

namespace KaraokeShell
{
    public class MediaEntityVM : XmlConfigEdit.BindableClass
    {
        #region Properties

        public long entityKey
        {
            get { return Get<long>(); }
            set { Set(value); }
        }

        public long parentKey
        {
            get { return Get<long>(); }
            set { Set(value); }
        }

        public Int32 entityType
        {
            get { return Get<Int32>(); }
            set { Set(value); }
        }

        public string mediaName
        {
            get { return Get<string>(); }
            set { Set(value); }
        }

        public string mediaNameTL
        {
            get { return Get<string>(); }
            set { Set(value); }
        }

        public string artistName
        {
            get { return Get<string>(); }
            set { Set(value); }
        }

        public string artistNameTL
        {
            get { return Get<string>(); }
            set { Set(value); }
        }

        public string sortAs
        {
            get { return Get<string>(); }
            set { Set(value); }
        }

        public string mediaType
        {
            get { return Get<string>(); }
            set { Set(value); }
        }

        public string mediaTheme
        {
            get { return Get<string>(); }
            set { Set(value); }
        }

        //Song Record Specific Data //

        public Int32 hitCount
        {
            get { return Get<Int32>(); }
            set { Set(value); }
        }

        public DateTime lastPlayed
        {
            get { return Get<DateTime>(); }
            set { Set(value); }
        }

        public DateTime addedDate
        {
            get { return Get<DateTime>(); }
            set { Set(value); }
        }

        public string mediaPath
        {
            get { return Get<string>(); }
            set { Set(value); }
        }

        public string libraryPath
        {
            get { return Get<string>(); }
            set { Set(value); }
        }

        public string mediaPlayer
        {
            get { return Get<string>(); }
            set { Set(value); }
        }

        public string selectedPlayer
        {
            get { return Get<string>(); }
            set { Set(value); }
        }

        public string defaultPlayer
        {
            get { return Get<string>(); }
            set { Set(value); }
        }

        public string playerParams
        {
            get { return Get<string>(); }
            set { Set(value); }
        }

        public string entityImage
        {
            get { return Get<string>(); }
            set { Set(value); }
        }

        public string entityImagePath
        {
            get { return Get<string>(); }
            set { Set(value); }
        }

        public bool isFavorite
        {
            get { return Get<Boolean>(); }
            set { Set(value); }
        }

        public bool HasLyrics
        {
            get { return Get<Boolean>(); }
            set { Set(value); }
        }

        // since these are referenced in the xaml files we need to post this way //
        public string entityLogo1
        {
            get { return Get<string>(); }
            set { Set(value); }
        }


        public string entityLogo2
        {
            get { return Get<string>(); }
            set { Set(value); }
        }

        public string entityLogo3
        {
            get { return Get<string>(); }
            set { Set(value); }
        }

        public bool isExcluded
        {
            get { return Get<Boolean>(); }
            set { Set(value); }
        }

        public string Comment
        {
            get { return Get <string>(); }
            set { Set(value); }
        }

        #endregion

        /// <summary>
        /// Text fields start as empty strings, so the IsEmpty checks and the text columns written
        /// by Create and Update get text rather than null. lastPlayed, addedDate, parentKey,
        /// libraryPath and entityImagePath are not assigned here.
        /// </summary>
        public MediaEntityVM()
        {
            entityKey = 0;
            mediaName = String.Empty;
            mediaNameTL = String.Empty;
            artistName = String.Empty;
            artistNameTL = String.Empty;
            sortAs = String.Empty;
            mediaType = String.Empty;
            mediaTheme = String.Empty;
            hitCount = 0;
            mediaPath = String.Empty;
            entityImage = String.Empty;
            mediaPlayer = String.Empty;
            selectedPlayer = String.Empty;
            defaultPlayer = String.Empty;
            playerParams = String.Empty;
            isFavorite = false;
            HasLyrics = false;
            // The logo slots start null because Read fills them by testing for null: lyrics take
            // entityLogo1 unless the favourite badge already holds it.
            entityLogo1 = null;
            entityLogo2 = null;
            entityLogo3 = null;
            isExcluded = false;
            Comment = String.Empty;
        }

        /// <summary>
        /// Setting mediaNameTL, sortAs or artistNameTL here raises their own notifications, which
        /// match no case below, so the chain stops after one level. Nothing is derived until
        /// App.mediaLibrary and its Library exist.
        /// </summary>
        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (App.mediaLibrary != null && App.mediaLibrary.Library != null)
                switch (propertyName)
                {
                    case "mediaName":
                        if (App.mediaLibrary.Library.UseTransliterate)
                        {
                            mediaNameTL = Transliterate.Unidecode(mediaName);
                        }
                        if (App.mediaLibrary.Library.UseSortAs)
                        {
                            sortAs = Utils.SortAsParser(mediaName, App.mediaLibrary.Library.SortAsPrefixes);
                        }
                        break;
                    case "artistName":
                        if (App.mediaLibrary.Library.UseTransliterate)
                        {
                            artistNameTL = Transliterate.Unidecode(artistName);
                        }
                        break;
                }
        }

        public void PopulateLibraryPath()
        {
            // A parentKey of 0 or less leaves libraryPath as it is.
            if (parentKey > 0)
            {
                libraryPath = App.mediaLibrary.GetLibraryPath(parentKey, true);
            }
        }

        //
        // Copy a media file to the library, copied media will go under a special directory in the library hierarchy, we need to iterate the library for each file to get the relative path
        //
        // sample sub-directory would loko like : Files\Anime\Naruto\2.0 Kazan\, any file type can be stored, its up to player to decide to use/hide it
        // Files\Movies\Fist of the North Star\
        // Files\Songs\Artist\Billboard\24 Carat\
        //
        public void CopyToLibrary(string sourceFile)
        {
            // Leading backslashes are trimmed from libraryPath because Path.Combine restarts at a
            // segment that begins with one, which would drop the library folder and "Files".
            string targetPath = Path.Combine(App.selectedLibrary.PathOnly, "Files", this.libraryPath.TrimStart(new char[] { '\\' }));
            if (!Directory.Exists(targetPath))
            {
                Directory.CreateDirectory(targetPath);
            }
            targetPath = Path.Combine(targetPath, Path.GetFileName(sourceFile));
            // some content could be dropped to the library, so avoid failing on copying to the same location
            if (targetPath != sourceFile)
            {
                // Overwrite is false, so an existing file of that name makes File.Copy throw.
                // Nothing catches it here, so the exception reaches the caller and mediaPath is
                // not changed.
                File.Copy(sourceFile, targetPath, false);
                // Files sharing the base name are copied along, as the import's "Copy files with
                // same name" does.
                FileUtils.CopySameNameFiles(sourceFile, Path.GetDirectoryName(targetPath));
            }
            // mediaPath points at the library location even when no copy was needed. Create later
            // stores it relative to the selected library.
            this.mediaPath = targetPath;
            App.WriteLog(string.Format("File written to library, library path : {0}", targetPath));
        }

        //
        // Create a new entity in the library
        //
        public long Create()
        {
            int currentEntityCount;
            // A libraryLimit of 0 or less means no cap. With a limit of 500 and 500 stored
            // entities, the insert is refused, -1 is returned and entityKey is not changed.
            if (App.config.libraryLimit > 0)
            {
                currentEntityCount = App.mediaLibrary.GetEntityCount();
                if (App.config.libraryLimit <= currentEntityCount)
                {
                    // silently discard insert request
                    App.WriteLog(string.Format("Library entity count limit reached, Limit : {0}", App.config.libraryLimit));
                    return -1;
                }
            }
            // An entity with no libraryPath yet gets one from GetLibraryPath for its parentKey,
            // with the second argument true.
            if (this.libraryPath.IsEmpty())
            {
                this.libraryPath = App.mediaLibrary.GetLibraryPath(this.parentKey, true);
            }
            // The derived fields are recomputed from the final names here, so they are stored even
            // if the object was filled while no library was loaded and OnPropertyChanged skipped
            // them.
            if (App.mediaLibrary.Library.UseTransliterate)
            {
                this.mediaNameTL = Transliterate.Unidecode(this.mediaName);
            }
            if (App.mediaLibrary.Library.UseTransliterate)
            {
                this.artistNameTL = Transliterate.Unidecode(this.artistName);
            }
            if (App.mediaLibrary.Library.UseSortAs)
            {
                this.sortAs = Utils.SortAsParser(this.mediaName, App.mediaLibrary.Library.SortAsPrefixes);
            }
            // AddText columns carry values, while AddRaw ones carry SQL text as written. That is
            // how AddedDate can take DATETIME('now'), which the database evaluates.
            DBInsertBuilder dbInsert = new DBInsertBuilder("Entity");
            dbInsert.AddRaw("ParentKey", parentKey.ToString());
            dbInsert.AddText("Name", this.mediaName);
            dbInsert.AddText("NameTL", this.mediaNameTL);
            dbInsert.AddText("Description", this.artistName);
            dbInsert.AddText("DescriptionTL", this.artistNameTL);
            dbInsert.AddText("SortAs", this.sortAs);
            // Address is stored relative to the selected library; Read turns it back into a full
            // path with GetLibraryFilePath.
            dbInsert.AddText("Address", App.selectedLibrary.GetLibraryRelativePath(this.mediaPath));
            dbInsert.AddText("MediaType", this.mediaType);
            dbInsert.AddText("MediaTheme", this.mediaTheme);
            dbInsert.AddRaw("Favorite", this.isFavorite ? "1" : "0");
            dbInsert.AddText("Player", this.mediaPlayer);
            dbInsert.AddText("PlayerParams", this.playerParams);
            dbInsert.AddRaw("EntityType", this.entityType.ToString());
            dbInsert.AddRaw("AddedDate", "DATETIME('now')");
            dbInsert.AddRaw("HitCount", "0");
            dbInsert.AddText("Logo", this.entityImage);
            dbInsert.AddText("LibraryPath", this.libraryPath);
            dbInsert.AddRaw("Excluded", this.isExcluded ? "1" : "0");
            // A new entity starts with HitCount 0 and HasLyrics 0; WikiVM.Update sets HasLyrics
            // once lyrics are saved for the key.
            dbInsert.AddRaw("HasLyrics", "0");
            dbInsert.AddText("Comment", this.Comment);
            // The key returned by InsertData becomes entityKey, so later Update calls write to
            // this row instead of inserting again.
            this.entityKey = App.mediaLibrary.InsertData(dbInsert.GetQuery());
            return this.entityKey;
        }

        /// <summary>
        /// Reads whatever row the reader is currently on, so the caller must already have advanced
        /// it, as BuildCollection does with sqReader.Read. With no argument, App.mediaLibrary is
        /// the source.
        /// </summary>
        public void Read(MediaLibrary mediaLibrary = null)
        {
            try
            {
                if (mediaLibrary == null)
                {
                    mediaLibrary = App.mediaLibrary;
                }

                this.entityType = mediaLibrary.GetInt("EntityType");
                this.entityKey = mediaLibrary.GetLong("EntityKey");
                this.parentKey = mediaLibrary.GetLong("ParentKey");
                this.mediaName = mediaLibrary.GetString("Name");
                // Stored NameTL is assigned after Name, so it replaces the value that
                // OnPropertyChanged has just derived from Name. SortAs and DescriptionTL follow
                // the same order.
                this.mediaNameTL = mediaLibrary.GetString("NameTL");
                this.artistName = mediaLibrary.GetString("Description");
                this.artistNameTL = mediaLibrary.GetString("DescriptionTL");
                this.sortAs = mediaLibrary.GetString("SortAs");
                this.mediaType = mediaLibrary.GetString("MediaType");
                this.mediaTheme = mediaLibrary.GetString("MediaTheme");
                this.hitCount = mediaLibrary.GetInt("HitCount");
                this.lastPlayed = mediaLibrary.GetDateTime("PlayedDate");
                this.addedDate = mediaLibrary.GetDateTime("AddedDate");
                this.mediaPath = mediaLibrary.Library.GetLibraryFilePath(mediaLibrary.GetString("Address"));
                this.libraryPath = mediaLibrary.GetString("LibraryPath");
                this.entityImage = mediaLibrary.GetString("Logo");
                // The image path is built from entityType and entityImage, so both must be read
                // before this line.
                this.entityImagePath = mediaLibrary.Library.GetLibraryImagePath(this.entityType, this.entityImage);
                this.isFavorite = mediaLibrary.GetInt("Favorite") > 0;
                if (this.isFavorite)
                {
                    this.entityLogo1 = "pack://application:,,,/Images/favorite.png";
                }
                this.HasLyrics = mediaLibrary.GetInt("HasLyrics") > 0;
                // With favourite and lyrics both set, entityLogo1 shows the favourite badge and
                // entityLogo2 the lyrics badge. With lyrics only, the lyrics badge goes in
                // entityLogo1.
                if (this.HasLyrics)
                {
                    if (this.entityLogo1 == null)
                    {
                        this.entityLogo1 = "pack://application:,,,/Images/lyrics.png";
                    }
                    else
                    {
                        this.entityLogo2 = "pack://application:,,,/Images/lyrics.png";
                    }
                }

                // get player info for media 
                this.mediaPlayer = mediaLibrary.GetString("Player");
                // Cleared before the lookup, so an object read a second time does not keep the
                // player name of an earlier row.
                this.selectedPlayer = String.Empty;
                if (!this.mediaPlayer.IsEmpty())
                {
                    // selectedPlayer stays empty when the stored player name or key is not found
                    // among the known players.
                    PlayerVM player = App.mediaPlayers.Locate(this.mediaPlayer);
                    if (player != null && !player.Name.IsEmpty())
                    {
                        selectedPlayer = player.Name;
                    }
                }
                this.playerParams = mediaLibrary.GetString("PlayerParams");
                this.isExcluded = (mediaLibrary.GetInt("Excluded") > 0);

                this.Comment = mediaLibrary.GetString("Comment");
            }
            catch (Exception ex)
            {
                // A failure is only logged. Fields assigned before the failing column keep their
                // new values and the rest keep their previous ones.
                App.WriteLog("Media read error : {0}".FormatWith(ex.Message));
            }
        }

        /// <summary>
        /// Returns entityKey. For an unsaved entity it returns whatever Create returns, including
        /// -1 when the library limit is reached.
        /// </summary>
        public long Update()
        {
            if (this.entityKey == 0)
            {
                return this.Create();
            }
            // Unlike Create, this lookup is made by entityKey with the second argument false.
            if (this.libraryPath.IsEmpty())
            {
                this.libraryPath = App.mediaLibrary.GetLibraryPath(this.entityKey, false);
            }

            // Only the editable columns are written, so ParentKey, EntityType, AddedDate,
            // HitCount, HasLyrics and Logo keep their stored values. Logo is written by
            // UpdateImage and HasLyrics by WikiVM.Update.
            DBUpdateBuilder dbUpdate = new DBUpdateBuilder("Entity");
            dbUpdate.AddKey("EntityKey", this.entityKey.ToString());
            dbUpdate.AddText("Name", this.mediaName);
            dbUpdate.AddText("NameTL", this.mediaNameTL);
            dbUpdate.AddText("Description", this.artistName);
            dbUpdate.AddText("DescriptionTL", this.artistNameTL);
            dbUpdate.AddText("SortAs", this.sortAs);
            // Read leaves mediaPath empty when the file is not found; the stored address is kept.
            if (!this.mediaPath.IsEmpty())
            {
                dbUpdate.AddText("Address", App.selectedLibrary.GetLibraryRelativePath(this.mediaPath));
            }
            dbUpdate.AddText("MediaType", this.mediaType);
            dbUpdate.AddText("MediaTheme", this.mediaTheme);
            dbUpdate.AddRaw("Favorite", this.isFavorite ? "1" : "0");
            dbUpdate.AddText("LibraryPath", this.libraryPath);
            dbUpdate.AddText("Player", this.mediaPlayer);
            dbUpdate.AddText("PlayerParams", this.playerParams);
            dbUpdate.AddRaw("Excluded", this.isExcluded ? "1" : "0");
            dbUpdate.AddText("Comment", this.Comment);

            App.mediaLibrary.ExecuteData(dbUpdate.GetQuery(false));
            return this.entityKey;
        }

        /// <summary>
        /// Writes only Player and PlayerParams for the row with this entityKey, leaving every other
        /// column as stored.
        /// </summary>
        public void UpdatePlayer()
        {
            DBUpdateBuilder dbUpdate = new DBUpdateBuilder("Entity");
            dbUpdate.AddKey("EntityKey", this.entityKey.ToString());
            dbUpdate.AddText("Player", this.mediaPlayer);
            dbUpdate.AddText("PlayerParams", this.playerParams);

            App.mediaLibrary.ExecuteData(dbUpdate.GetQuery(false));
        }

        /// <summary>
        /// Returns false without writing for an unsaved entity with entityKey 0; otherwise it
        /// returns the result of ExecuteData.
        /// </summary>
        public bool UpdateImage()
        {
            if (this.entityKey == 0)
            {
                return false;
            }
            if (File.Exists(this.entityImagePath))
            {
                // Only the file name is stored, so Images\cover.jpg is saved as cover.jpg, and
                // Read rebuilds the full path with GetLibraryImagePath. A missing file clears the
                // stored logo instead.
                this.entityImage = Path.GetFileName(this.entityImagePath);
            }
            else
            {
                this.entityImage = string.Empty;
            }
            DBUpdateBuilder dbUpdate = new DBUpdateBuilder("Entity");
            dbUpdate.AddKey("EntityKey", this.entityKey.ToString());
            dbUpdate.AddText("Logo", this.entityImage);
            return App.mediaLibrary.ExecuteData(dbUpdate.GetQuery(false));
        }

        /// <summary>
        /// Runs the same statement as WikiVM.Delete, removing the Wiki rows for this entityKey;
        /// this statement does not touch the Entity row.
        /// </summary>
        public void Delete()
        {
            // you need to clean up any wiki hung off this entity
            App.mediaLibrary.ExecuteData("DELETE FROM Wiki WHERE EntityKey = {0}".FormatWith(this.entityKey));
        }
    }
}
