/*
 * Keeps a register of media libraries in the master config database (table "Libraries" via
 * App.configLibrary) and copies each library's settings into that library's own database (table
 * "Library" via MediaLibrary). LibraryVM holds one library's bindable settings: assigning FullPath
 * normalises the path and prepares the Files and Images subfolders, and its path helpers resolve
 * image and media file names against those subfolders. Libraries is an observable list plus a
 * key-to-library dictionary, and its read, create and delete methods keep the two in step. Its
 * constructor loads every row through ReadLibraries, which relies on LibraryVM.Read taking its
 * fields from the reader row that has just been advanced.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.IO;
using System.Xml;
using KaraokeShell;
using System.Collections.Specialized;
using System.Collections.ObjectModel;
using System.Data.SQLite;

namespace KaraokeShell
{
    /// <summary>
    /// One library's settings as bindable properties, with save, load and delete against the master
    /// config table and, when a MediaLibrary is open, the library's own table.
    /// </summary>
    public class LibraryVM : XmlConfigEdit.BindableClass
    {
        /// <summary>
        /// Caches resolved image paths by image name, or by the entity type's string for unnamed
        /// images; entries are never removed, so a file added or deleted after its first lookup
        /// keeps its cached result.
        /// </summary>
        public Dictionary<string, string> imagePathMap = new Dictionary<string, string>();
        public int LibraryKey { get { return Get<int>("LibraryKey"); } set { Set(value, "LibraryKey"); } }
        public string Name { get { return Get<string>("Name"); } set { Set(value, "Name"); } }
        public string Description { get { return Get<string>("Description"); } set { Set(value, "Description"); } }
        public string FullPath
        {
            get { return Get<string>("FullPath"); }
            // Splits the value and fills in what is missing: "music.db" has no directory, so it
            // becomes exePath\Library\music.db, while "C:\Lib\" has no file name, so it becomes
            // C:\Lib\library.db.
            set
            {
                string fullPath = value;
                if (!fullPath.IsEmpty())
                {
                    string dirName = System.IO.Path.GetDirectoryName(fullPath);
                    string fileName = System.IO.Path.GetFileName(fullPath);

                    if (dirName.IsEmpty())
                        dirName = System.IO.Path.Combine(App.config.exePath, "Library");

                    if (fileName.IsEmpty())
                        fileName = "library.db";

                    fullPath = System.IO.Path.Combine(dirName, fileName);
                    Set(fullPath, "FullPath");
                    // PathOnly must be set before CreateFolders, which builds the subfolder paths
                    // from it.
                    PathOnly = dirName;
                    FileName = fileName;
                    CreateFolders();
                }
                else
                {
                    Set("", "FullPath");
                    PathOnly = "";
                    FileName = "";
                }
            }
        }
        public string Image
        {
            get { return Get<string>("Image"); }
            set
            {
                // ImagePath is recomputed on every assignment and uses PathOnly, so FullPath has
                // to be set first for the Images lookup to use the right folder.
                Set(value, "Image");
                UpdateImagePath();
            }
        }

        public string ImagePath { get { return Get<string>("ImagePath"); } set { Set(value, "ImagePath"); } }
        public string PathOnly { get { return Get<string>("PathOnly"); } set { Set(value, "PathOnly"); } }
        public string FileName { get { return Get<string>("FileName"); } set { Set(value, "FileName"); } }
        public string Collation { get { return Get<string>("Collation"); } set { Set(value, "Collation"); } }
        public int MediaCount { get { return Get<int>("MediaCount"); } set { Set(value, "MediaCount"); } }
        public bool UseTransliterate { get { return Get<bool>("UseTransliterate"); } set { Set(value, "UseTransliterate"); } }
        public bool UseSortAs { get { return Get<bool>("UseSortAs"); } set { Set(value, "UseSortAs"); } }
        public string SortAsPrefixes { get { return Get<string>("SortAsPrefixes"); } set { Set(value, "SortAsPrefixes"); } }
        public bool IsIncluded { get { return Get<bool>("IsIncluded"); } set { Set(value, "IsIncluded"); } }

        public MediaLibrary mediaLibrary = null;
        public string filesPath = string.Empty;
        public string imagesPath = string.Empty;

        public LibraryVM()
        {
            LibraryKey = 0;
            Name = string.Empty;
            MediaCount = 0;
            UpdateImagePath();
        }

        /// <summary>
        /// Resolves Image in three steps: an existing file at Image is used as it is; otherwise its
        /// file name is looked up in PathOnly\Images, so "D:\pics\cover.jpg" becomes
        /// PathOnly\Images\cover.jpg; if neither exists, the configured default folder image is
        /// used.
        /// </summary>
        public void UpdateImagePath()
        {
            ImagePath = App.config.defaultFolderImage;
            if (!string.IsNullOrWhiteSpace(Image))
            {
                // Case it's a full path
                if (File.Exists(Image))
                    ImagePath = Image;
                else
                {
                    ImagePath = System.IO.Path.Combine(PathOnly, @"Images\", System.IO.Path.GetFileName(Image));
                    if (!File.Exists(ImagePath))
                        ImagePath = App.config.defaultFolderImage;
                }
            }
        }

        /// <summary>
        /// Lookup order is the cache, then PathOnly\Images\imageName, then imageName as a path of
        /// its own, then a default chosen by entity type. The default is cached too, so later calls
        /// for a missing image skip the file checks.
        /// </summary>
        public string GetLibraryImagePath(int entityType, string imageName)
        {
            string imgPath = string.Empty;
            try
            {
                if (!imageName.IsEmpty())
                {
                    // On a miss TryGetValue sets imgPath to null, so an exception raised before
                    // the next assignment makes the method return null.
                    if (imagePathMap.TryGetValue(imageName, out imgPath))
                        return imgPath;

                    imgPath = System.IO.Path.Combine(PathOnly, "Images", imageName);

                    if (File.Exists(imgPath))
                    {
                        imagePathMap.Add(imageName, imgPath);
                        return imgPath;
                    }

                    if (File.Exists(imageName))
                    {
                        imgPath = imageName;
                        imagePathMap.Add(imageName, imgPath);
                        return imgPath;
                    }
                }
                else
                    imageName = entityType.ToString();

                if (entityType == MediaLibrary.ENTITY_TYPE_FOLDER)
                    imgPath = App.config.defaultFolderImage;
                else
                    imgPath = App.config.defaultEntityImage;

                // Guarded because the key may be entityType.ToString(), which was never checked
                // against the cache above.
                if (!imagePathMap.ContainsKey(imageName))
                    imagePathMap.Add(imageName, imgPath);
           }
            catch (Exception Ex)
            {
                // After logging, the method returns whatever imgPath held when the exception was
                // raised.
                App.logWriter.LogException("Image path resolution error, Image : {0}".FormatWith(imageName), Ex);
            }
            return imgPath;
        }

        public string GetLibraryFilePath(string fileName)
        {
            if (!fileName.IsEmpty())
            {
                // A URL (MediaType "URL") is handed to the player as it is.
                if (fileName.IndexOf("://") > 0)
                    return fileName;

                // The leading backslashes are trimmed because Path.Combine drops the earlier parts
                // when the last part is rooted. For example, "\pop\a.mp3" becomes
                // PathOnly\Files\pop\a.mp3.
                string filePath = System.IO.Path.Combine(PathOnly, "Files", fileName.TrimStart('\\'));
                if (File.Exists(filePath))
                    return filePath;

                // The name is then tried as a path of its own. If neither file exists, the result
                // is the empty string.
                if (File.Exists(fileName))
                    return fileName;
            }
            return "";
        }

        /// <summary>
        /// Does the reverse of GetLibraryFilePath: with PathOnly "C:\Lib", "C:\Lib\Files\pop\a.mp3"
        /// becomes "pop\a.mp3". A path outside the Files folder comes back only trimmed, with its
        /// leading backslashes removed.
        /// </summary>
        public string GetLibraryRelativePath(string filePath)
        {
            if (!filePath.IsEmpty())
            {
                filePath = filePath.Trim();
                string libFilePath = System.IO.Path.Combine(PathOnly, "Files");
                filePath = filePath.Replace(libFilePath, "").TrimStart('\\');
                return filePath;
            }
            return "";
        }

        /// <summary>
        /// Creates only the Files and Images subfolders, never the library folder itself. If
        /// PathOnly is empty or missing, filesPath and imagesPath keep their previous values.
        /// </summary>
        public void CreateFolders()
        {
            if (!PathOnly.IsEmpty() && Directory.Exists(PathOnly))
            {
                filesPath = System.IO.Path.Combine(PathOnly, "Files");
                imagesPath = System.IO.Path.Combine(PathOnly, "Images");
                if (!Directory.Exists(filesPath))
                    Directory.CreateDirectory(filesPath);
                if (!Directory.Exists(imagesPath))
                    Directory.CreateDirectory(imagesPath);
            }
        }

        /// <summary>
        /// Inserts a new row into the master Libraries table and takes the returned key as
        /// LibraryKey. Success means a positive key, so a new library whose insert throws reports
        /// false with the key still at 0.
        /// </summary>
        public bool Create()
        {
            try
            {
                // Insert into master config library database
                var dBInsertBuilder = new DBInsertBuilder("Libraries");
                dBInsertBuilder.AddText("Name", Name);
                dBInsertBuilder.AddText("Description", Description);
                dBInsertBuilder.AddText("Path", FullPath);
                dBInsertBuilder.AddText("Image", Image);
                dBInsertBuilder.AddText("Collation", Collation);
                dBInsertBuilder.AddRaw("UseTransliterate", UseTransliterate ? "1" : "0");
                dBInsertBuilder.AddRaw("UseSortAs", UseSortAs ? "1" : "0");
                dBInsertBuilder.AddText("SortAsPrefixes", SortAsPrefixes);
                dBInsertBuilder.AddRaw("MediaCount", MediaCount.ToString());
                dBInsertBuilder.AddRaw("IsIncluded", IsIncluded ? "1" : "0");

                // The MediaLibrary is opened before the insert, so a registered library already
                // has its own database object.
                if (mediaLibrary == null)
                    mediaLibrary = new MediaLibrary(false, this);
                if(mediaLibrary != null)
                    LibraryKey = (int)App.configLibrary.InsertData(dBInsertBuilder.GetQuery());
            }
            catch (Exception Ex)
            {
                App.WriteLog("Create library [{0}] failed, exception : {1}".FormatWith(Name, Ex.Message));
            }
            return (LibraryKey > 0);
        }

        /// <summary>
        /// Takes its values from the row the caller has just advanced on App.configLibrary's
        /// reader, so it is only meaningful inside a read loop such as ReadLibraries. It returns
        /// false only when an exception is raised.
        /// </summary>
        public bool Read()
        {
            bool bRead = true;
            try
            {
                LibraryKey = App.configLibrary.GetInt("LibraryKey");
                Name = App.configLibrary.GetString("Name");
                Description = App.configLibrary.GetString("Description");
                // FullPath comes before Image so that UpdateImagePath, called by the Image setter,
                // searches the new PathOnly.
                FullPath = App.configLibrary.GetString("Path");
                Image = App.configLibrary.GetString("Image");
                Collation = App.configLibrary.GetString("Collation");
                MediaCount = App.configLibrary.GetInt("MediaCount");
                IsIncluded = App.configLibrary.GetBool("IsIncluded");
                UseTransliterate = App.configLibrary.GetBool("UseTransliterate");
                UseSortAs = App.configLibrary.GetBool("UseSortAs");
                SortAsPrefixes = App.configLibrary.GetString("SortAsPrefixes");
                // A library whose database file is gone stays listed but is marked excluded, and
                // no MediaLibrary is opened for it.
                if (FullPath.IsEmpty() || !File.Exists(FullPath))
                {
                    IsIncluded = false;
                }
                else
                    mediaLibrary = new MediaLibrary(false, this);
            }
            catch (Exception)
            {
                App.logWriter.WriteLog("The libary open exception : {0}".FormatWith(Name));
                bRead = false;
            }
            return bRead;
        }

        /// <summary>
        /// Saves the settings: a key of 0 means the library was never registered, so it is
        /// inserted; otherwise its master row is updated.
        /// </summary>
        public void Update()
        {
            if (LibraryKey == 0)
              Create();
            else
            {
                // Update master config library database
                DBUpdateBuilder dBUpdateConfig = new DBUpdateBuilder("Libraries");
                dBUpdateConfig.AddKey("LibraryKey", LibraryKey.ToString());
                dBUpdateConfig.AddText("Name", Name);
                dBUpdateConfig.AddText("Path", FullPath);
                dBUpdateConfig.AddText("Description", Description);
                dBUpdateConfig.AddText("Image", Image);
                dBUpdateConfig.AddText("Collation", Collation);
                dBUpdateConfig.AddRaw("MediaCount", MediaCount.ToString());
                dBUpdateConfig.AddRaw("UseTransliterate", UseTransliterate ? "1" : "0");
                dBUpdateConfig.AddRaw("UseSortAs", UseSortAs ? "1" : "0");
                dBUpdateConfig.AddText("SortAsPrefixes", SortAsPrefixes);
                dBUpdateConfig.AddRaw("IsIncluded", IsIncluded ? "1" : "0");
                App.configLibrary.ExecuteData(dBUpdateConfig.GetQuery(false));
            }

            // When the library's own database is open, the same settings are copied into its
            // single Library row. Path and IsIncluded are stored only in the master table.
            if (mediaLibrary != null)
            {
                DBUpdateBuilder dBUpdateBuilder = new DBUpdateBuilder("Library");
                dBUpdateBuilder.AddText("Name", Name);
                dBUpdateBuilder.AddText("Description", Description);
                dBUpdateBuilder.AddText("Image", Image);
                dBUpdateBuilder.AddText("Collation", Collation);
                dBUpdateBuilder.AddRaw("MediaCount", MediaCount.ToString());
                dBUpdateBuilder.AddRaw("UseTransliterate", UseTransliterate ? "1" : "0");
                dBUpdateBuilder.AddRaw("UseSortAs", UseSortAs ? "1" : "0");
                dBUpdateBuilder.AddText("SortAsPrefixes", SortAsPrefixes);
                mediaLibrary.ExecuteData(dBUpdateBuilder.GetQuery(true));
            }
        }

        /// <summary>
        /// Removes only the master config row. The library database file and its Files and Images
        /// folders stay on disk.
        /// </summary>
        public void Delete()
        {
            // Delete from master config library database
            App.configLibrary.ExecuteData("DELETE FROM Libraries WHERE LibraryKey = {0}".FormatWith(LibraryKey));
        }
    }

    /// <summary>
    /// Each change goes through Create, Delete or ReadLibraries so that the list and librariesMap
    /// hold the same libraries.
    /// </summary>
    public class Libraries : ObservableCollection<LibraryVM>
    {
        public Object libraryLock = new Object();
        /// <summary>
        /// Shared placeholder returned for unknown keys so callers always get a non-null library.
        /// Callers compare against it by reference before changing anything.
        /// </summary>
        public LibraryVM EmptyLibrary = new LibraryVM();
        public Dictionary<int, LibraryVM> librariesMap = new Dictionary<int, LibraryVM>();

        public Libraries()
        {
            ReadLibraries();
        }

        /// <summary>
        /// Loads the master rows sorted by name. Rows whose Read fails are skipped and not counted.
        /// </summary>
        public void ReadLibraries()
        {
            librariesMap.Clear();
            if (App.configLibrary.SelectData("SELECT * FROM Libraries ORDER BY Name"))
            {
                int count = 1;
                while (App.configLibrary.sqReader.Read())
                {
                    LibraryVM library = new LibraryVM();
                    if (library.Read())
                    {
                        Add(library);
                        librariesMap.Add(library.LibraryKey, library);
                        count++;
                        // A positive libraryCount caps the number loaded. With a cap of 3, count
                        // reaches 4 after the third add and loading stops, so at most three
                        // libraries load; 0 or less means no cap.
                        if (App.config.libraryCount > 0 && App.config.libraryCount < count)
                            return;
                    }
                }
            }
        }

        /// <summary>
        /// Registers a library database file that already exists: its single Library row supplies
        /// the settings, and the library is marked included. Returns false if the file or row is
        /// missing, the limit is reached, or anything throws.
        /// </summary>
        public bool AddExistingLibrary(string libraryPath)
        {
            bool libraryAdded = false;
            try
            {
                if (File.Exists(libraryPath))
                {
                    LibraryVM library = new LibraryVM();
                    library.FullPath = libraryPath;
                    // mediaLibrary is set here, so LibraryVM.Create reuses it instead of opening
                    // another.
                    library.mediaLibrary = new MediaLibrary(false, library);
                    if (library.mediaLibrary.SelectData("SELECT * FROM Library") && library.mediaLibrary.sqReader.Read())
                    {
                        library.Name = library.mediaLibrary.GetString("Name");
                        library.Description = library.mediaLibrary.GetString("Description");
                        library.Image = library.mediaLibrary.GetString("Image");
                        library.Collation = library.mediaLibrary.GetString("Collation");
                        library.MediaCount = library.mediaLibrary.GetInt("MediaCount");
                        library.IsIncluded = true;
                        library.UseTransliterate = library.mediaLibrary.GetBool("UseTransliterate");
                        library.UseSortAs = library.mediaLibrary.GetBool("UseSortAs");
                        library.SortAsPrefixes = library.mediaLibrary.GetString("SortAsPrefixes");
                        libraryAdded = Create(library);
                    }
                }
            }
            catch (Exception Ex)
            {
                libraryAdded = false;
                App.logWriter.WriteLog("Library add exception : {0}".FormatWith(Ex.Message));
            }
            return libraryAdded;
        }

        /// <summary>
        /// Applies the same cap as ReadLibraries, using the current Count. For example, with
        /// libraryCount 2 and two libraries listed, the new one is refused before any database
        /// write.
        /// </summary>
        public bool Create(LibraryVM library)
        {
            if (App.config.libraryCount > 0 && App.config.libraryCount <= Count)
            {
                App.logWriter.DisplayLog(App.Trans("Library limit reached!"));
                return false;
            }

            if (library.Create())
            {
                Add(library);
                librariesMap.Add(library.LibraryKey, library);
                return true;
            }
            return false;
        }

        /// <summary>
        /// The master row is deleted first, while the library still holds the key used in the
        /// DELETE statement.
        /// </summary>
        public void Delete(LibraryVM library)
        {
            library.Delete();
            librariesMap.Remove(library.LibraryKey);
            Remove(library);
        }

        public LibraryVM GetLibrary(int libraryKey)
        {
            lock (libraryLock)
            {
                LibraryVM library = null;
                if (librariesMap.TryGetValue(libraryKey, out library))
                    return library;
            }
            return EmptyLibrary;
        }

        /// <summary>
        /// Compares full paths as upper-case strings, so only letter case is ignored. Differently
        /// written paths to the same file, such as one containing ".\", are not matched.
        /// </summary>
        public bool DoesLibraryExists(string libPath)
        {
            libPath = libPath.ToUpper();
            foreach (LibraryVM library in this)
            {
                if(library.FullPath.ToUpper() == libPath)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Applies inclusion flags from web parameters named "cb-&lt;key&gt;"; parameters without
        /// that prefix are ignored. For example, "cb-12=on" includes library 12, and any value
        /// other than ON, TRUE, CHECKED or 1 excludes it. Each change is saved at once through
        /// Update.
        /// </summary>
        public void StatusChange(NameValueCollection queryString)
        {
            try
            {
                int key = 0;
                string statusValue = string.Empty;
                bool bStatus = true;

                foreach (string param in queryString)
                {
                    statusValue = queryString[param].ToUpper();
                    bStatus = ((statusValue == "ON") || (statusValue == "TRUE") || (statusValue == "CHECKED") || (statusValue == "1"));
                    if (param.StartsWith("cb-"))
                    {
                        key = Converter.To<int>(param.Substring(3));
                        // A suffix that does not give a positive key is skipped.
                        if (key > 0)
                        {
                            LibraryVM library = GetLibrary(key);
                            // An unknown key gets the shared EmptyLibrary, which is left as it is.
                            if (library != EmptyLibrary)
                            {
                                library.IsIncluded = bStatus;
                                library.Update();
                            }
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                App.logWriter.WriteLog("Web library select failed  : {0}".FormatWith(Ex.Message));
            }
        }

        /// <summary>
        /// Writes a MediaLibrary root holding mediaLib's config node followed by one Library
        /// element per listed library. Returns false and logs the error if writing throws, in which
        /// case the file may be left incomplete.
        /// </summary>
        public bool ExportDataToXMLFile(string xmlFile, MediaLibrary mediaLib)
        {
            bool bExported = true;
            try
            {
                using (XmlTextWriter wrtSettings = new XmlTextWriter(xmlFile, Encoding.UTF8))
                {
                    wrtSettings.WriteStartDocument();
                    wrtSettings.WriteStartElement("MediaLibrary");
                    mediaLib.ExportConfigNodeToXMLFile(wrtSettings);

                    wrtSettings.WriteStartElement("Libraries");
                    foreach (LibraryVM library in this)
                    {
                        wrtSettings.WriteStartElement("Library");
                        wrtSettings.WriteElementString("LibraryKey", library.LibraryKey.ToString());
                        wrtSettings.WriteElementString("Name", library.Name);
                        wrtSettings.WriteElementString("Description", library.Description);
                        // ImagePath goes to the web side as a root-relative URL of the local path, which
                        // the web remote serves when it lies in the library's Images or the template folder.
                        wrtSettings.WriteElementString("Image", Configuration.GetRelativeURL(library.ImagePath));
                        wrtSettings.WriteElementString("MediaCount", library.MediaCount.ToString());
                        wrtSettings.WriteElementString("IsIncluded", library.IsIncluded ? "1" : "0");
                        wrtSettings.WriteEndElement();
                    }
                    wrtSettings.WriteEndElement();

                    wrtSettings.WriteEndElement();
                    wrtSettings.WriteEndDocument();
                    wrtSettings.Flush();
                    wrtSettings.Close();
                }
            }
            catch (Exception Ex)
            {
                bExported = false;
                App.logWriter.WriteLog("LIbraries XML Writer exception : {0}".FormatWith(Ex.Message));
            }
            return bExported;
        }
    }
}
