/*
 * Wraps one library's SQLite file. It opens the file, or an empty database in its place, creates
 * and upgrades the schema, and runs the queries that browse, search and edit a tree of folder and
 * media rows in the Entity table. The query methods run SelectData, which leaves rows in the
 * shared reader sqReader, or only build lastQuery for the caller to run. The XML export methods
 * then read that same reader, so a load call must come right before ExportDataToXMLFile, with no
 * other query in between. Paging state lives on the participant object: cached counts, the last
 * folder, the last search and its sort. Navigation and config nodes are queued separately and
 * written ahead of the entity rows.
 */
using Ionic.Zip;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Xml;

namespace KaraokeShell
{
    /// <summary>
    /// One instance serves one library for either the desktop or the web side. isWebAccess decides
    /// whether excluded media are hidden and whether list queries run at once.
    /// </summary>
    public class MediaLibrary : DBAccess
    {
        // Entity Type
        public const int ENTITY_TYPE_FOLDER = 0;
        /// <summary>
        /// These match the EntityType column: 0 marks a folder row and 1 a media row. Both kinds
        /// share the Entity table and form a tree through ParentKey, where 0 is the library root.
        /// </summary>
        public const int ENTITY_TYPE_MEDIA = 1;
        /// <summary>
        /// Cached count of media rows (EntityType 1). The library-limit checks compare against this
        /// value, so it must be refreshed by GetEntityCount or the insert methods before a limit
        /// can be enforced.
        /// </summary>
        public int entityCount = 0;
        /// <summary>
        /// Holds per-user browsing and search state. The constructor leaves it null, so it must be
        /// assigned before LoadFolder, QuickSearch, PowerSearch or SearchEntity are called.
        /// </summary>
        public Participant participant = null;
        public bool isWebAccess = false;

        public LibraryVM Library = null;
        /// <summary>
        /// GetEntity fills this reusable holder only when populate is true. GetEntityFullPath reads
        /// its fields afterwards.
        /// </summary>
        public LibraryEntity entity = new LibraryEntity();
        /// <summary>
        /// Either empty or " COLLATE KSCUSTOM". It is appended to ORDER BY and LIKE clauses so that
        /// sorting follows the library's collation once one is loaded.
        /// </summary>
        public string collateName = string.Empty;

        /// <summary>
        /// A FIFO queue, so nodes are exported in the order they were added.
        /// </summary>
        public Queue navigationNodes = new Queue();     // To access specific entity
        public Queue configNodes = new Queue();         // To access configuration data

        /// <summary>
        /// library must not be null despite its default, because Library.FullPath is read straight
        /// away.
        /// </summary>
        public MediaLibrary(bool _isWebAccess = false, LibraryVM library = null)
        {
            isWebAccess = _isWebAccess;
            Library = library;
            libraryDB = Library.FullPath;

            // A blank path, or a web request for a library that is not marked as included, opens
            // Empty.db instead. Web users then see an empty library rather than the real file.
            if (string.IsNullOrWhiteSpace(Library.FullPath) || (_isWebAccess && !Library.IsIncluded))
            {
                libraryDB = Path.Combine(App.config.exePath, "Empty.db");     // Empty library
            }

            OpenDB(libraryDB);

            if (!string.IsNullOrWhiteSpace(Library.Collation))
            {
                App.logWriter.WriteLog("Setting Locale to : {0}".FormatWith(Library.Collation));
                // icu_load_collation registers the ICU collation for the library's locale under
                // the name KSCUSTOM. The name is single-quote escaped because it is placed inside
                // the SQL string.
                ExecuteData($"SELECT icu_load_collation('{EscapeSQLData(Library.Collation)}', 'KSCUSTOM');");
                collateName = $" COLLATE KSCUSTOM";
            }

            // Schema work is skipped for web access on an existing file. The desktop side, or a
            // file just created, runs the three steps in order: tables first, then missing
            // columns, then the default Library row.
            if (!isWebAccess || isNewLibrary)
            {
                ReCreateTables();
                VerifyTables();
                InsertDefaults();
            }
        }

        // Database Related
        public override void ReCreateTables()
        {
            string sql = string.Empty;
            App.logWriter.SetProcessID("ReCreate Tables");

            // Each table is created in its own transaction. IF NOT EXISTS makes a rerun on an
            // existing file leave the tables and their data untouched.
            sql = @"BEGIN TRANSACTION;
                            CREATE TABLE IF NOT EXISTS Library (Name TEXT, Description TEXT, Image TEXT, Collation TEXT, MediaCount INT, UseTransliterate NUMERIC, UseSortAs NUMERIC, SortAsPrefixes TEXT);
                         COMMIT;";
            ExecuteData(sql);

            // One table holds both folders and media. The indexes serve the queries below:
            // ParentKey for folder listing, HitCount and Favorite for top and favourite lists,
            // PlayedDate and AddedDate for recent and new lists, and Address for file lookups.
            sql = @"BEGIN TRANSACTION;
                            CREATE TABLE IF NOT EXISTS Entity (EntityKey INTEGER PRIMARY KEY, ParentKey NUMERIC, EntityType NUMERIC,  Name TEXT, NameTL TEXT, Description TEXT, DescriptionTL TEXT, SortAs TEXT, Address TEXT, MediaType TEXT,  Logo TEXT,  Template TEXT,  Background TEXT, AddedDate TEXT,  PlayedDate TEXT, HitCount NUMERIC, Favorite NUMERIC DEFAULT 0, Player TEXT, PlayerParams TEXT, MediaTheme TEXT, HasLyrics NUMERIC DEFAULT 0, LibraryPath TEXT, Excluded NUMERIC DEFAULT 0, Comment TEXT);
                            CREATE UNIQUE INDEX IF NOT EXISTS iKey ON Entity(EntityKey ASC);
                            CREATE INDEX IF NOT EXISTS iParentKey ON Entity(ParentKey ASC);
                            CREATE INDEX IF NOT EXISTS iHitCount ON Entity(HitCount DESC);
                            CREATE INDEX IF NOT EXISTS iFavorite ON Entity(Favorite, HitCount DESC);
                            CREATE INDEX IF NOT EXISTS iRecent ON Entity(PlayedDate DESC);
                            CREATE INDEX IF NOT EXISTS iNew ON Entity(AddedDate DESC);
                            CREATE INDEX IF NOT EXISTS iAddress ON Entity(Address ASC);
                        COMMIT;";
            ExecuteData(sql);

            sql = @"BEGIN TRANSACTION;
                            CREATE TABLE IF NOT EXISTS Wiki (EntityKey INTEGER, Artist TEXT, Album Text, URL TEXT, Tags TEXT, Wiki TEXT, Tracks TEXT, Lyrics TEXT);
                            CREATE INDEX IF NOT EXISTS iWiki ON Wiki(EntityKey ASC);
                        COMMIT;";
            ExecuteData(sql);

            // MissingFiles and OrphanedEntities hold only keys. The Load methods join them back to
            // Entity to produce full rows.
            sql = @"BEGIN TRANSACTION;
                            CREATE TABLE IF NOT EXISTS MissingFiles (EntityKey INTEGER);
                            CREATE INDEX IF NOT EXISTS iMissingFiles ON MissingFiles(EntityKey ASC);
                        COMMIT;";
            ExecuteData(sql);

            sql = @"BEGIN TRANSACTION;
                            CREATE TABLE IF NOT EXISTS OrphanedEntities (EntityKey INTEGER);
                            CREATE INDEX IF NOT EXISTS iOrphanedEntities ON OrphanedEntities(EntityKey ASC);
                        COMMIT;";
            ExecuteData(sql);

            sql = @"BEGIN TRANSACTION;
                            CREATE TABLE IF NOT EXISTS PlayerParameters (EntityKey INTEGER, BGMode TEXT, BGTheme TEXT, BGImage TEXT, BGVideo TEXT, BGColor TEXT, PlaySpeed TEXT, ToneKey TEXT, Volume TEXT);
                            CREATE INDEX IF NOT EXISTS iPlayerParameters ON PlayerParameters(EntityKey ASC);
                        COMMIT;";
            ExecuteData(sql);

            sql = @"BEGIN TRANSACTION;
                            CREATE TABLE IF NOT EXISTS Tulhuur (TulhuurKey INTEGER PRIMARY KEY, Tulhuur TEXT, AddedDate TEXT);
                            CREATE UNIQUE INDEX IF NOT EXISTS iTulhuur ON Tulhuur(TulhuurKey ASC);
                        COMMIT;";
            ExecuteData(sql);
        }

        public override void VerifyTables()
        {
            App.logWriter.SetProcessID("Verify Table Fields");

            // Columns are passed as name/type pairs. VerifyColumns is given the columns that later
            // queries rely on, so that files made with an older schema can still be read.
            VerifyColumns("Entity", new string[,] { {"MediaTheme", "TEXT"}, {"HasLyrics", "NUMERIC"}, {"NameTL", "TEXT"},
                                                    {"DescriptionTL", "TEXT"}, {"SortAs", "TEXT"}, {"LibraryPath", "TEXT"},
                                                    {"Excluded", "NUMERIC DEFAULT 0"}, { "Comment", "TEXT"}});

            VerifyColumns("Library", new string[,] { {"Name", "TEXT"}, {"Description", "TEXT"}, { "Image", "TEXT"}, { "Collation", "TEXT"},
                                                    {"MediaCount", "INT"}, { "UseTransliterate", "NUMERIC"}, { "UseSortAs", "NUMERIC"},
                                                    { "SortAsPrefixes", "TEXT" }});

            // Backfills HasLyrics from the Wiki table so that it agrees with any non-empty Lyrics
            // text already stored.
            ExecuteData(@"UPDATE Entity Set HasLyrics=1 WHERE EXISTS (SELECT 1 FROM Wiki WHERE EntityKey=Entity.EntityKey AND LENGTH(Lyrics) > 0)");
            // Rows where Excluded is NULL are set to 0. Without this, the web filter "Excluded =
            // 0" would drop them, because in SQL NULL = 0 is not true.
            ExecuteData(@"UPDATE Entity Set Excluded=0 WHERE Excluded isnull");
        }

        public override void InsertDefaults()
        {
            string sql = string.Empty;
            App.logWriter.SetProcessID("Insert Defaults");

            // Only inserts when the table is empty, so the Library table holds a single default
            // row after the first run.
            if (GetCount("SELECT COUNT(*) FROM Library") < 1)
            {
                sql = "INSERT INTO Library (Name, Description, Image, Collation, MediaCount, UseTransliterate, UseSortAs, SortAsPrefixes) SELECT 'My Library', '', '', '', 0, 0, 0, '';";
                ExecuteData(sql);
            }
        }

        // Specific tasks
        public int GetEntityCount()
        {
            // Folders are not counted: only EntityType 1 rows count towards the library limit.
            entityCount = GetCount("SELECT COUNT(*) FROM Entity WHERE EntityType=1");
            return entityCount;
        }

        /// <summary>
        /// On true, the reader is left on the first row, so the caller can read its columns
        /// straight away.
        /// </summary>
        public bool SelectSingleEntity(string sqlQuery)
        {
            if (SelectData(sqlQuery))
            {
                if (sqReader.Read())
                {
                    return true;
                }
            }
            return false;
        }

        public bool LoadAllEntities()
        {
            // Ordering by ParentKey groups each folder's children together, and then sorts them by
            // name using the library collation.
            return SelectData($"SELECT * FROM Entity ORDER BY ParentKey, Name {collateName}");
        }

        public bool LoadEntity(long entityKey)
        {
            // The LEFT JOIN keeps entities that have no Wiki row; their Wiki columns come back as
            // NULL. The reader is not advanced, so the caller must call Read itself.
            return SelectData(string.Format("SELECT * FROM Entity e LEFT JOIN Wiki w ON e.EntityKey = w.EntityKey WHERE e.EntityKey={0}", entityKey));
        }

        /// <summary>
        /// With populate set, the first row is copied into entity. Without it, the reader is only
        /// moved onto the row, and the caller reads its columns through GetLong or GetString, as
        /// AddNavigationParentNode does. If populate is true but no row exists, the else branch
        /// reads again and also yields false.
        /// </summary>
        public bool GetEntity(long entityKey, bool populate = false)
        {
            bool returnValue = false;
            if (SelectData(string.Format("SELECT * FROM Entity WHERE EntityKey={0}", entityKey)))
            {
                if (populate && sqReader.Read())
                {
                    entity.entityKey = GetLong("EntityKey");
                    entity.parentKey = GetLong("ParentKey");
                    entity.entityType = GetInt("EntityType");
                    entity.Name = GetString("Name");
                    entity.Description = GetString("Description");
                    entity.Address = GetString("Address");
                    entity.mediaType = GetString("MediaType");
                    entity.LibraryPath = GetString("LibraryPath");

                    returnValue = true;
                }
                else
                {
                    returnValue = sqReader.Read();
                }
            }
            return returnValue;
        }

        public bool HitCount(long entityKey, bool resetCount = false)
        {
            string sql = "";

            // A reset clears the count but still stamps PlayedDate. The entity therefore stays in
            // the recently played list while dropping out of top played, which filters on HitCount
            // > 0.
            if (resetCount)
            {
                sql = string.Format("UPDATE Entity SET HitCount = 0, PlayedDate = DATETIME('now') WHERE EntityKey={0}", entityKey);
            }
            else
            {
                sql = string.Format("UPDATE Entity SET HitCount = HitCount + 1, PlayedDate = DATETIME('now') WHERE EntityKey={0}", entityKey);
            }

            return ExecuteData(sql);
        }

        /// <summary>
        /// Builds the path prefix that later searches match against LibraryPath. A folder's
        /// LibraryPath is its parent's path, so its own name is appended; a media row's LibraryPath
        /// already names its containing folder. For example, folder B under folder A with
        /// LibraryPath "\A" gives "\A\B". A row with no stored path gives "\" followed by its name.
        /// </summary>
        public string GetEntityFullPath(long entityKey)
        {
            string returnPath = string.Empty;

            GetEntity(entityKey, true);

            if (entity.LibraryPath.IsEmpty())
            {
                returnPath = string.Format(@"\{0}", entity.Name);
            }
            else
            {
                if (entity.entityType == ENTITY_TYPE_FOLDER)
                {
                    returnPath = string.Format(@"{0}\{1}", entity.LibraryPath, entity.Name);
                }
                else
                {
                    returnPath = entity.LibraryPath;
                }
            }
            return returnPath;
        }

        /// <summary>
        /// Returns one page of rows through LIMIT start,limit. The total count is cached in
        /// participant.prevFolderCount for paging. Key 0, the root, keeps the default order:
        /// folders first, then by name.
        /// </summary>
        public bool LoadFolder(long folderKey, int start, int limit)
        {
            string whereQuery = string.Format("FROM Entity WHERE ParentKey={0}", folderKey);
            string orderQuery = $" ORDER BY EntityType, Name{collateName}";

            // Sorting
            if (folderKey > 0)
            {
                // The sort comes from the participant's choice. These fragments lack the ORDER BY
                // keyword, which the view switch below adds.
                switch (participant.sortAs)
                {
                    case "SORTAS":
                        orderQuery = $"Description, Name{collateName}";
                        break;
                    case "SORTPOPULARITY":
                        orderQuery = "HitCount DESC";
                        break;
                    case "SORTNEW":
                        orderQuery = "AddedDate DESC";
                        break;
                    case "SORTSA":  // Default is to Sort as.
                    default:
                        orderQuery = $"Name, Description{collateName}";
                        break;
                }

                switch (participant.viewAs)
                {
                    case "SONG":
                        // This check must run before prevFolderKey is updated further down.
                        // Otherwise the search path would never be recomputed after the first
                        // visit.
                        if (folderKey != participant.prevFolderKey || Library.LibraryKey != participant.prevLibraryKey)
                        {
                            participant.lastSearchPath = GetEntityFullPath(folderKey);
                        }
                        // The SONG view flattens the folder: it lists every media row whose
                        // LibraryPath starts with the folder's full path, at any depth.
                        whereQuery = string.Format("FROM Entity WHERE EntityType = 1 AND LibraryPath like '{0}%'", EscapeSQLData(participant.lastSearchPath));
                        orderQuery = " ORDER BY " + orderQuery;
                        break;

                    default:
                        // Rebuilds the same filter as above, so the query text is formed anew
                        // here.
                        whereQuery = string.Format("FROM Entity WHERE ParentKey={0}", folderKey);        // To avoid cache
                        orderQuery = " ORDER BY EntityType, " + orderQuery;
                        break;
                }
            }

            if (isWebAccess)
            {
                whereQuery += " AND Excluded = 0 ";
            }

            // Recounts only when the folder or the library changes. Later pages of the same folder
            // reuse prevFolderCount instead of running COUNT again.
            if (folderKey != participant.prevFolderKey || Library.LibraryKey != participant.prevLibraryKey)
            {
                participant.prevFolderKey = folderKey;
                participant.prevLibraryKey = Library.LibraryKey;
                participant.prevFolderCount = 0;
                participant.prevFolderCount = GetCount($"SELECT count(*) {whereQuery}");
            }

            return SelectData($"SELECT * {whereQuery} {orderQuery} Limit {start},{limit} ");
        }

        public long UpdateFolder(long parentKey, long entityKey, string Name, string folderType, string logo, string background)
        {
            // Blank images fall back to the default folder image and the default background image.
            if (string.IsNullOrWhiteSpace(logo))
            {
                logo = "/DEFAULTFOLDERIMAGE.jpg";
            }

            if (string.IsNullOrWhiteSpace(background))
            {
                background = "/DEFAULTBGIMAGE.jpg";
            }

            // A key of 0 means a new folder. The insert and the LAST_INSERT_ROWID select run as
            // one batch, and the reader's first column gives the new key. If the batch fails, 0 is
            // returned.
            if (entityKey == 0)
            {
                if (SelectData(string.Format(@"INSERT INTO Entity 
                                                (ParentKey, EntityType, Name, MediaType, Logo,  Background, AddedDate) 
                                                VALUES ({0}, 0, '{1}', '{2}', '{3}', '{4}', DATETIME('now')); 
                                          SELECT LAST_INSERT_ROWID() FROM Entity LIMIT 1;", parentKey, EscapeSQLData(Name), EscapeSQLData(folderType), EscapeSQLData(logo), EscapeSQLData(background))))
                {
                    sqReader.Read();
                    return sqReader.GetInt64(0);
                }
            }
            else
            {
                // An update changes only the name, type and images. ParentKey and LibraryPath keep
                // their values.
                ExecuteData(string.Format(@"UPDATE Entity 
                                              SET Name = '{1}'
                                                , MediaType = '{2}'
                                                , Logo = '{3}'
                                                , Background = '{4}'
                                           WHERE EntityKey = {0}", entityKey, EscapeSQLData(Name), EscapeSQLData(folderType), EscapeSQLData(logo), EscapeSQLData(background)));
            }

            return entityKey;
        }

        /// <summary>
        /// Only ParentKey is set to the target folder. The row's LibraryPath column is not touched
        /// by this statement.
        /// </summary>
        public bool MoveEntity(long moveEntityKey, long moveToFolderKey)
        {
            return SelectData(string.Format(@"UPDATE Entity Set ParentKey = {0} WHERE EntityKey ={1}", moveToFolderKey, moveEntityKey));
        }

        public bool CopyEntity(long copyEntityKey, long copyToFolderKey)
        {
            // Checks against the cached entityCount, so the count must have been loaded before
            // this call.
            if (App.config.libraryLimit > 0 && App.config.libraryLimit <= entityCount)
            {
                App.WriteLog(string.Format("Library entity count limit reached, Limit : {0}", App.config.libraryLimit));
                return false;
            }

            // The copy takes the path of the folder it is copied to, as PopulateLibraryPath gives it.
            bool returnValue = ExecuteData(string.Format(@"INSERT INTO Entity (ParentKey, EntityType,  Name, Description, Address, MediaType,  Logo,  Template,  Background, AddedDate,  PlayedDate, HitCount, Favorite, Player, PlayerParams, LibraryPath)
                                                    SELECT {1}, EntityType,  Name, Description, Address, MediaType,  Logo,  Template,  Background, AddedDate,  PlayedDate, HitCount, Favorite, Player, PlayerParams, @LibraryPath
                                                      FROM Entity
                                                     WHERE EntityKey = {0}", copyEntityKey, copyToFolderKey), new SQLiteParameter("@LibraryPath", GetLibraryPath(copyToFolderKey, true)));

            // The count is refreshed only while a limit is in force, because nothing else here
            // reads it.
            if (App.config.libraryLimit > 0)
            {
                GetEntityCount();
            }

            return returnValue;
        }

        /// <summary>
        /// On the web side the query runs at once and is capped by the configured topPlayed count.
        /// On the desktop side only lastQuery is built and true is returned, leaving the caller to
        /// run it. The list methods below follow the same pattern.
        /// </summary>
        public bool LoadTopPlayed()
        {
            lastQuery = "SELECT * FROM Entity WHERE EntityType=1 AND HitCount > 0 ";
            if (isWebAccess)
            {
                lastQuery += " AND Excluded = 0 ";
            }
            lastQuery += " ORDER BY HitCount DESC ";
            if (isWebAccess)
            {
                lastQuery += $" LIMIT {App.config.topPlayed}";
            }

            return isWebAccess ? SelectData(lastQuery) : true;
        }

        public bool LoadRecentlyPlayed(bool returnQuery = false)
        {
            lastQuery = "SELECT * FROM Entity WHERE EntityType=1 ";
            if (isWebAccess)
            {
                lastQuery += " AND Excluded = 0 ";
            }
            lastQuery += " ORDER BY PlayedDate DESC ";
            if (isWebAccess)
            {
                lastQuery += $" LIMIT {App.config.recentPlayed}";
            }

            return isWebAccess ? SelectData(lastQuery) : true;
        }

        public bool LoadNewlyAdded()
        {
            lastQuery = "SELECT * FROM Entity WHERE EntityType=1 ";
            if (isWebAccess)
            {
                lastQuery += " AND Excluded = 0 ";
            }
            lastQuery += " ORDER BY AddedDate DESC ";
            if (isWebAccess)
            {
                lastQuery += $" LIMIT {App.config.newAdded}";
            }

            return isWebAccess ? SelectData(lastQuery) : true;
        }

        /// <summary>
        /// Unlike the other lists, favourites have no LIMIT even for web access.
        /// </summary>
        public bool LoadFavorities()
        {
            lastQuery = "SELECT * FROM Entity WHERE EntityType=1 AND Favorite = 1 ";
            if (isWebAccess)
            {
                lastQuery += " AND Excluded = 0 ";
            }
            lastQuery += " ORDER BY HitCount DESC ";

            return isWebAccess ? SelectData(lastQuery) : true;
        }

        public bool LoadMissingFiles()
        {
            // The Excluded flag is not applied here, so these lists show every matching row
            // whatever its exclusion state.
            lastQuery = "SELECT * FROM Entity e JOIN MissingFiles f ON e.EntityKey = f.EntityKey ORDER BY e.Name";

            return isWebAccess ? SelectData(lastQuery) : true;
        }

        public bool LoadExcludedMedias()
        {
            lastQuery = "SELECT * FROM Entity e WHERE Excluded=1 ORDER BY e.Name";

            return isWebAccess ? SelectData(lastQuery) : true;
        }

        /// <summary>
        /// The entities BuildOrphanedEntities found last.
        /// </summary>
        public bool LoadOrphanedEntities()
        {
            // The join returns the Entity row for each key in OrphanedEntities, in name order.
            lastQuery = "SELECT * FROM Entity e JOIN OrphanedEntities o ON e.EntityKey = o.EntityKey ORDER BY e.Name";

            return isWebAccess ? SelectData(lastQuery) : true;
        }

        public bool LoadFolderAllEntities(long folderKey)
        {
            // The path is looked up through App.mediaLibrary rather than through this instance, so
            // it reads from whichever library that object has open. Rows are ordered by path, so
            // each folder's media stay together.
            lastQuery = $"SELECT * FROM Entity WHERE EntityType = 1 AND LibraryPath like '{EscapeSQLData(App.mediaLibrary.GetLibraryPath(folderKey, true))}%' ORDER by LibraryPath, Name {collateName}";

            return isWebAccess ? SelectData(lastQuery) : true;
        }

        public bool LoadSubFoldersOnly(long folderKey)
        {
            lastQuery = $"SELECT * FROM Entity WHERE ParentKey ={folderKey} AND EntityType = 0 Order By Name {collateName} ";

            return isWebAccess ? SelectData(lastQuery) : true;
        }

        public bool LoadFolderEntitiesOnly(long folderKey)
        {
            lastQuery = $"SELECT * FROM Entity WHERE ParentKey ={folderKey} AND EntityType = 1 Order By Name {collateName}";

            return isWebAccess ? SelectData(lastQuery) : true;
        }

        /// <summary>
        /// Editor Search : Detailed Result, do not exclude from result.
        /// </summary>
        /// <param name="whereQuery"></param>
        /// <returns></returns>
        public bool LibraryEditorSearch(string whereQuery)
        {
            // whereQuery is raw SQL supplied by the caller and is placed as it stands. Only
            // lastQuery is set, and nothing is executed here.
            lastQuery = $@"SELECT *
                                        FROM Entity e 
                                    LEFT JOIN Wiki w on e.EntityKey = w.EntityKey
                                        WHERE {whereQuery}
                                    ORDER BY e.Name {collateName}";

            return true;
        }

        /// <summary>
        /// whereQuery is a complete SQL condition from the caller, placed unescaped into both
        /// queries.
        /// </summary>
        public bool QuickSearch(string whereQuery, int start, int limit)
        {
            if (isWebAccess)
            {
                whereQuery += " AND Excluded = 0 ";
            }

            // The full condition string is stored as the cache key in prevSearchKeyword. This is
            // the same field that PowerSearch and SearchEntity use for their keywords, so
            // switching between them forces a recount.
            if (whereQuery != participant.prevSearchKeyword)
            {
                participant.prevSearchKeyword = whereQuery;
                participant.prevSearchCount = 0;
                participant.prevSearchCount = GetCount($@"SELECT count(*) 
                                                             FROM Entity e 
                                                        LEFT JOIN Wiki w on e.EntityKey = w.EntityKey
                                                            WHERE {whereQuery}");
            }

            // When the count is zero, no select runs and false is returned, so the reader keeps
            // whatever it held before.
            if (participant.prevSearchCount > 0)
            {
                return SelectData($@"SELECT *
                                                    FROM Entity e 
                                               LEFT JOIN Wiki w on e.EntityKey = w.EntityKey
                                                   WHERE {whereQuery}
                                                ORDER BY e.Name {collateName}
                                                LIMIT {start}, {limit}");
            }
            return false;
        }

        /// <summary>
        /// searchIn chooses the column to match. Anything unrecognised falls back to song names.
        /// ARTIST matches Description for both folders and media, because it adds no EntityType
        /// test.
        /// </summary>
        public bool PowerSearch(string keyWord, string searchIn, int start, int limit)
        {
            string whereQuery = string.Empty;
            string safeKeyWord = EscapeSQLData(keyWord);

            switch (searchIn)
            {
                case "ARTIST":
                    whereQuery = $" e.Description LIKE '%{safeKeyWord}%' ";
                    if (Library.UseTransliterate)
                    {
                        // With transliteration on, the keyword "love" in ARTIST mode becomes
                        // "(e.Description LIKE '%love%' OR e.DescriptionTL LIKE '%love%')", and
                        // "FROM Entity e WHERE" is then put in front of it.
                        whereQuery = $" ({whereQuery} OR e.DescriptionTL LIKE '%{safeKeyWord}%') ";
                    }
                    whereQuery = "FROM Entity e WHERE " + whereQuery;
                    break;
                case "FOLDER":
                    whereQuery = $" e.EntityType = {ENTITY_TYPE_FOLDER} AND e.Name LIKE '%{safeKeyWord}%' ";
                    if (Library.UseTransliterate)
                    {
                        whereQuery = $" e.EntityType = {ENTITY_TYPE_FOLDER} AND (e.Name LIKE '%{safeKeyWord}%' OR e.NameTL LIKE '%{safeKeyWord}%') ";
                    }
                    whereQuery = "FROM Entity e WHERE " + whereQuery;
                    break;
                case "WIKI":
                    // Wiki and lyrics searches need an inner join, so only entities with a Wiki
                    // row can match.
                    whereQuery = $"FROM Entity e JOIN Wiki w ON e.EntityKey = w.EntityKey WHERE w.Wiki LIKE '%{safeKeyWord}%' ";
                    break;
                case "LYRICS":
                    whereQuery = $"FROM Entity e JOIN Wiki w ON e.EntityKey = w.EntityKey WHERE w.Lyrics LIKE '%{safeKeyWord}%' ";
                    break;
                case "SONG":
                default:
                    whereQuery = $" e.EntityType = {ENTITY_TYPE_MEDIA} AND e.Name LIKE '%{safeKeyWord}%' ";
                    if (Library.UseTransliterate)
                    {
                        whereQuery = $" e.EntityType = {ENTITY_TYPE_MEDIA} AND (e.Name LIKE '%{safeKeyWord}%' OR e.NameTL LIKE '%{safeKeyWord}%') ";
                    }
                    whereQuery = "FROM Entity e WHERE " + whereQuery;
                    break;
            }

            if (isWebAccess)
            {
                whereQuery += " AND Excluded = 0 ";
            }

            // The count is cached per keyword and search-field pair. Unlike QuickSearch, the
            // select below runs even when the count is zero.
            if (keyWord != participant.prevSearchKeyword || searchIn != participant.prevSearchIn)
            {
                participant.prevSearchKeyword = keyWord;
                participant.prevSearchIn = searchIn;
                participant.prevSearchCount = 0;
                participant.prevSearchCount = GetCount($"SELECT count(*) {whereQuery}");
            }

            // Only e.* is selected, so the Wiki columns from a join do not reach the export.
            return SelectData($"SELECT e.* {whereQuery} ORDER BY e.Name {collateName} LIMIT {start}, {limit}");
        }

        public bool SearchEntity(string keyWord, int start, int limit)
        {
            // Power search keeps its field in prevSearchIn; this search keeps its sort there, so a query
            // built by another search or for another sort is not reused.
            string searchIn = "SEARCH " + participant.sortAs;
            // The condition and sort are built once per keyword and sort and stored on the
            // participant. Later pages skip straight to the select at the end.
            if (keyWord != participant.prevSearchKeyword || searchIn != participant.prevSearchIn)
            {
                string searchQuery = string.Empty;
                string nameQuery = string.Empty;
                string entityQuery = string.Empty;
                string safeKeyWord = EscapeSQLData(keyWord);

                participant.prevSearchKeyword = keyWord;
                participant.prevSearchIn = searchIn;
                participant.prevSearchCount = 0;

                // Matches the keyword in either the name or the description. The transliterated
                // columns are added when the library uses transliteration.
                searchQuery = $" e.Name LIKE '%{safeKeyWord}%' {collateName} OR e.Description LIKE '%{safeKeyWord}%' {collateName} ";
                if (Library.UseTransliterate)
                {
                    nameQuery = $" OR e.NameTL LIKE '%{safeKeyWord}%' {collateName} OR e.DescriptionTL LIKE '%{safeKeyWord}%' {collateName}";
                }

                // Restricts the search to the folder last browsed, but only when the user asked
                // for this, that folder is not the root, and it belongs to this library.
                if (participant.searchInCurrent && participant.prevFolderKey > 0 && participant.prevLibraryKey == Library.LibraryKey)
                {
                    participant.lastSearchPath = GetEntityFullPath(participant.prevFolderKey);
                    entityQuery = $" e.LibraryPath like '{EscapeSQLData(participant.lastSearchPath)}%' ";
                }

                // This switch mirrors the one in LoadFolder but stores the fragment on the
                // participant, so later pages can sort the same way without rebuilding it.
                switch (participant.sortAs)
                {
                    case "SORTAS":
                        participant.prevSortAs = " Description, Name";
                        break;
                    case "SORTPOPULARITY":
                        participant.prevSortAs = " HitCount DESC";
                        break;
                    case "SORTNEW":
                        participant.prevSortAs = " AddedDate DESC";
                        break;
                    case "SORTSA":  // Default is to Sort as.
                    default:
                        participant.prevSortAs = " Name, Description";
                        break;
                }

                if (entityQuery.IsEmpty())
                {
                    participant.prevSearchQuery = $"({searchQuery} {nameQuery})";
                }
                else
                {
                    participant.prevSearchQuery = $"{entityQuery} AND ({searchQuery} {nameQuery})";
                }

                if (isWebAccess)
                {
                    participant.prevSearchQuery += " AND e.Excluded = 0 ";
                }

                // Counts with the same condition that the paged select uses, so paging totals and
                // page contents agree.
                participant.prevSearchCount = GetCount($"SELECT count(*) FROM Entity e WHERE {participant.prevSearchQuery} ");

            }

            // A self-join on ParentKey adds the parent folder's name as Path. Rows at the root get
            // NULL there.
            return SelectData($@"SELECT e.*, pe.Name AS Path
                                                FROM Entity e
                                                LEFT JOIN Entity pe ON e.ParentKey = pe.EntityKey
                                                WHERE {participant.prevSearchQuery}
                                                ORDER BY {participant.prevSortAs}
                                                LIMIT {start}, {limit}
                                                ");
        }

        public bool RandomEntity(string fileTypes)
        {
            // "mp4,cdg" becomes "( Address like '%mp4' OR Address like '%cdg' ) AND", so only
            // addresses that end in a listed type can match. An empty string still yields one
            // empty item and a filter of "Address like '%'".
            string[] fileTypeList = fileTypes.Split(new char[] { ',' });
            string fileTypeFilter = "";

            foreach (string fileType in fileTypeList)
            {
                if (string.IsNullOrWhiteSpace(fileTypeFilter))
                {
                    fileTypeFilter = " ( ";
                }
                else
                {
                    fileTypeFilter += " OR ";
                }

                fileTypeFilter += $" Address like '%{EscapeSQLData(fileType)}'";
            }

            if (!string.IsNullOrWhiteSpace(fileTypeFilter))
            {
                fileTypeFilter += " )  AND ";
            }

            string sqlCount = $"SELECT count(*) as Total FROM Entity WHERE {fileTypeFilter} EntityType = 1";
            int totalCount = GetCount(sqlCount);

            // The seed keeps only the low 16 bits of the clock ticks.
            Random indexRandom = new Random((int)DateTime.Now.Ticks & 0x0000ffff);

            // Next(totalCount) gives a value from 0 to totalCount-1, used as the offset into rows
            // sorted by their first column. With no matches, Next(0) returns 0, no row is found,
            // and the method returns false.
            sqlCount = $@"SELECT e.*
                                               FROM Entity e
                                              WHERE {fileTypeFilter} EntityType = 1
                                           ORDER BY 1
                                            LIMIT 1 OFFSET {indexRandom.Next(totalCount)}";

            return SelectData(sqlCount) && sqReader.Read();
        }

        /// <summary>
        /// Returns -1 when the limit is reached, 0 when the insert fails, and the new key on
        /// success. On success the cached count is raised, so a run of imports is limited without
        /// recounting.
        /// </summary>
        public long InsertFileEntity(long parentKey, int Type, string Name, string Description, string filePath)
        {
            if (App.config.libraryLimit > 0 && App.config.libraryLimit <= entityCount)
            {
                App.WriteLog(string.Format("Library entity count limit reached, Limit : {0}", App.config.libraryLimit));
                return -1;
            }

            if (SelectData(string.Format(@"INSERT INTO Entity (ParentKey, EntityType, Name, Description, Address, MediaType,  Logo,  Background, Template,  AddedDate,  PlayedDate, HitCount, Favorite) VALUES ({0}, {1}, '{2}', '{3}', '{4}', 'File', '/DEFAULTENTITYIMAGE.jpg', '/DEFAULTBGIMAGE.jpg',  'DEFAULT', DATETIME('now'), NULL, 0, 0); SELECT LAST_INSERT_ROWID() FROM Entity LIMIT 1;", parentKey, Type, EscapeSQLData(Name), EscapeSQLData(Description), EscapeSQLData(filePath))))
            {
                sqReader.Read();
                entityCount += 1;
                return sqReader.GetInt64(0);
            }
            return 0;
        }

        /// <summary>
        /// A key of 0 inserts a new media row, and the limit is checked only on this path. An
        /// update leaves ParentKey as it was, so parentKey is used only when inserting. If the
        /// insert fails, entityKey stays 0 and 0 is returned.
        /// </summary>
        public long UpdateMedia(long parentKey, long entityKey, string Name, string filePath, string mediaType, int isFavorite, string selectedPlayer, string playerParams)
        {
            if (entityKey == 0)
            {
                if (App.config.libraryLimit > 0 && App.config.libraryLimit <= entityCount)
                {
                    App.WriteLog(string.Format("Library entity count limit reached, Limit : {0}", App.config.libraryLimit));
                    return -1;
                }
                if (SelectData(string.Format(@"INSERT INTO Entity 
                                                (     ParentKey
                                                    , Name
                                                    , Address
                                                    , MediaType
                                                    , Favorite
                                                    , Player
                                                    , PlayerParams
                                                    , EntityType
                                                    , AddedDate
                                                    , HitCount
                                                    , Logo
                                                ) 
                                         VALUES (     {0}
                                                    , '{1}'
                                                    , '{2}'
                                                    , '{3}'
                                                    , {4}
                                                    , '{5}'
                                                    , '{6}'
                                                    , 1
                                                    , DATETIME('now')
                                                    , 0
                                                    , '/DEFAULTENTITYIMAGE.jpg'
                                                ); 
                                        SELECT LAST_INSERT_ROWID() FROM Entity LIMIT 1;"
                                                , parentKey, EscapeSQLData(Name), EscapeSQLData(filePath), EscapeSQLData(mediaType), isFavorite
                                                , EscapeSQLData(selectedPlayer), EscapeSQLData(playerParams))))
                {
                    sqReader.Read();
                    entityCount += 1;
                    entityKey = sqReader.GetInt64(0);
                }
            }
            else
            {
                ExecuteData(string.Format(@"UPDATE Entity 
                                                SET   Name = '{1}'
                                                    , Address = '{2}'
                                                    , Favorite = {3}
                                                    , MediaType = '{4}'
                                                    , Player = '{5}'
                                                    , PlayerParams = '{6}'
                                           WHERE EntityKey = {0} "
                                                , entityKey, EscapeSQLData(Name), EscapeSQLData(filePath), isFavorite
                                                , EscapeSQLData(mediaType), EscapeSQLData(selectedPlayer), EscapeSQLData(playerParams)));

            }
            return entityKey;
        }

        public void UpdateMediaImage(long entityKey, string logoImage)
        {
            ExecuteData(string.Format(@"UPDATE Entity 
                                                SET   Logo = '{1}'
                                           WHERE EntityKey = {0} ", entityKey, EscapeSQLData(logoImage)));
        }

        /// <summary>
        /// The key is compared as quoted text. Under SQLite's type affinity rules, an INTEGER
        /// PRIMARY KEY column compared with text such as '5' converts the text to a number, so the
        /// row still matches.
        /// </summary>
        public void ChangeFavorities(string entityKey, int isFav)
        {
            ExecuteData(string.Format("UPDATE Entity SET Favorite = {1} WHERE EntityKey = '{0}'", EscapeSQLData(entityKey), isFav));
        }

        /// <summary>
        /// Walks up the parent chain recursively. For A (key 1, parent 0) and B (key 2, parent 1),
        /// GetLibraryPath(2, true) gives "\A\B", while GetLibraryPath(2) gives "\A". The name is
        /// read before recursing because the recursive call replaces the shared reader.
        /// </summary>
        public string GetLibraryPath(long entityKey, bool includeItself = false)
        {
            string returnValue = "";

            if (SelectData(string.Format("SELECT ParentKey, Name FROM Entity e WHERE EntityKey = {0} LIMIT 1", entityKey)))
            {
                if (sqReader.Read())
                {
                    long parentKey = sqReader.GetInt64(0);
                    string entityName = sqReader.GetString(1);

                    if (parentKey > 0)
                    {
                        returnValue = GetLibraryPath(parentKey, true);
                    }

                    if (includeItself)
                    {
                        returnValue = returnValue + @"\" + entityName;
                    }

                }
            }

            return returnValue;
        }

        // Navigtion Node
        public void ClearNavigationNode()
        {
            navigationNodes.Clear();
        }

        public void AddNavigationEntityPath(int entityKey)
        {
            // Builds the breadcrumb root first. The row's values are read, the reader is closed,
            // and the parent chain is walked before this entity's node is queued. For song 3
            // inside B inside A, A is queued and then B; media rows add no node.
            if (SelectData(string.Format("SELECT EntityKey, ParentKey, Name, EntityType FROM Entity e WHERE EntityKey = {0} LIMIT 1", entityKey)))
            {
                if (sqReader.Read())
                {
                    int parentKey = sqReader.GetInt32(1);
                    string entityName = sqReader.GetString(2);
                    int entityType = sqReader.GetInt32(3);

                    if (parentKey > 0)
                    {
                        sqReader.Close();
                        AddNavigationEntityPath(parentKey);
                    }

                    if (entityType == ENTITY_TYPE_FOLDER)
                    {
                        AddNavigationNode("ParentPath", entityName, $"{entityKey}");
                    }
                }
            }
        }

        public void AddNavigationParentNode(long entityKey, bool parentItself = false)
        {
            long parentKey = 0;

            // parentItself treats the given key as the folder to describe. Otherwise the entity's
            // own ParentKey is looked up first.
            if (parentItself)
            {
                parentKey = entityKey;
            }
            else
            {
                if (GetEntity(entityKey, false))
                {
                    parentKey = GetLong("ParentKey");
                }
            }

            // The root has no row of its own, so its label comes from the localised resource, with
            // the default folder image.
            if (parentKey == 0)
            {
                navigationNodes.Enqueue(new NavigationNode("ParentFolder", App.GetResource("LIBRARYTREE_FULLLIBRARY"), ""));
                navigationNodes.Enqueue(new NavigationNode("ParentLogo", "/DEFAULTFOLDERIMAGE.jpg", ""));
            }
            else
            {
                if (GetEntity(parentKey, false))
                {
                    navigationNodes.Enqueue(new NavigationNode("ParentFolder", GetString("Name"), ""));
                    navigationNodes.Enqueue(new NavigationNode("ParentLogo", GetString("Logo"), ""));
                    navigationNodes.Enqueue(new NavigationNode("ParentBackground", GetString("Background"), ""));

                    // GetWiki replaces the reader, so the folder columns above must be read before
                    // this call.
                    if (GetWiki(parentKey))
                    {
                        navigationNodes.Enqueue(new NavigationNode("ParentWiki", GetString("Wiki"), ""));
                        navigationNodes.Enqueue(new NavigationNode("ParentTags", GetString("Tags"), ""));
                        navigationNodes.Enqueue(new NavigationNode("ParentURL", GetString("URL"), ""));
                        navigationNodes.Enqueue(new NavigationNode("ParentTracks", GetString("Tracks"), ""));
                    }
                }
                else
                {
                    navigationNodes.Enqueue(new NavigationNode("ParentFolder", "", ""));
                    navigationNodes.Enqueue(new NavigationNode("ParentLogo", "/DEFAULTFOLDERIMAGE.jpg", ""));
                    navigationNodes.Enqueue(new NavigationNode("ParentBackground", "/DEFAULTBGIMAGE.jpg", ""));
                }
            }

            // Library name and key are queued in every case, after the parent nodes.
            navigationNodes.Enqueue(new NavigationNode("LibraryName", Library.Name, ""));
            navigationNodes.Enqueue(new NavigationNode("LibraryKey", Library.LibraryKey.ToString(), ""));
        }

        public void AddNavigationNode(string nodeName, string nodeValue, string nodeAttr = "")
        {
            // Nodes with an empty name are dropped, because an XML element with an empty name
            // cannot be written.
            if (nodeName != "")
            {
                navigationNodes.Enqueue(new NavigationNode(nodeName, nodeValue, nodeAttr));
            }
        }

        public void AddMessageNode(string message)
        {
            // Messages go to the config queue, not the navigation queue, so they are exported
            // under Config.
            AddConfigNode("Message", message);
        }

        // Config Node
        public void AddConfigNode(string nodeName, string nodeValue, string nodeAttr = "")
        {
            if (nodeName != "")
            {
                configNodes.Enqueue(new NavigationNode(nodeName, nodeValue, nodeAttr));
            }
        }

        public void AddConfigNode()
        {
            AddConfigNode("RequestName", App.config.GetConfig("Configuration/Queue/RequestName", ""));
            AddConfigNode("RequestPicture", App.config.GetConfig("Configuration/Queue/RequestPicture", ""));
        }

        /// <summary>
        /// Boolean flags are written as "1" or "0", except ParticipantInfoProvided, which uses
        /// "true" or "false".
        /// </summary>
        public void AddParticipantNode(Participant participant)
        {
            AddConfigNode("IsAdmin", participant.isAdmin ? "1" : "0");
            AddConfigNode("IsMasterRemote", participant.isMasterRemote ? "1" : "0");
            AddConfigNode("ParticipantName", participant.name);
            AddConfigNode("ParticipantPicture", participant.GetPicture(true));
            AddConfigNode("ParticipantViewAs", participant.viewAs);
            AddConfigNode("ParticipantSortAs", participant.sortAs);
            AddConfigNode("ParticipantInfoProvided", participant.IsInfoProvided() ? "true" : "false");
            AddConfigNode("SearchInCurrentFolder", participant.searchInCurrent ? "1" : "0");
        }

        public void ExportConfigNodeToXMLFile(XmlTextWriter xmlWriter)
        {
            if (configNodes.Count > 0)
            {
                xmlWriter.WriteStartElement("Config");

                // foreach leaves the queue's contents in place, so entries remain for later
                // exports until the queue is cleared.
                foreach (NavigationNode navNode in configNodes)
                {
                    xmlWriter.WriteStartElement(navNode.nodeName);
                    if (!string.IsNullOrEmpty(navNode.nodeAttr))
                    {
                        xmlWriter.WriteAttributeString("Key", navNode.nodeAttr);
                    }
                    // Values are escaped by EscapeHTMLText and then wrapped in CDATA. nodeAttr,
                    // when present, becomes the Key attribute.
                    xmlWriter.WriteCData(EscapeHTMLText(navNode.nodeValue));
                    xmlWriter.WriteEndElement();
                }
                xmlWriter.WriteEndElement();
            }
        }

        public void ExportNavigationNodeToXMLFile(XmlTextWriter xmlWriter)
        {
            if (navigationNodes.Count > 0)
            {
                xmlWriter.WriteStartElement("Navigation");

                foreach (NavigationNode navNode in navigationNodes)
                {
                    xmlWriter.WriteStartElement(navNode.nodeName);
                    if (!string.IsNullOrEmpty(navNode.nodeAttr))
                    {
                        xmlWriter.WriteAttributeString("Key", navNode.nodeAttr);
                    }
                    xmlWriter.WriteCData(EscapeHTMLText(navNode.nodeValue));
                    xmlWriter.WriteEndElement();
                }
                xmlWriter.WriteEndElement();
            }
        }

        /// <summary>
        /// Consumes whatever rows the last load or search left in sqReader, turning each into an
        /// Entity element. An exception is logged and writing stops, so a partial list can remain
        /// inside the document.
        /// </summary>
        public void ExportEntitiesToXMLFile(XmlTextWriter xmlWriter)
        {
            try
            {
                if (sqReader != null && !sqReader.IsClosed)
                {
                    while (sqReader.Read())
                    {
                        xmlWriter.WriteStartElement("Entity");
                        ExportEntityPartToXMLFile(xmlWriter);

                        //  Add LibraryKey
                        xmlWriter.WriteElementString("LibraryKey", Library.LibraryKey.ToString());

                        xmlWriter.WriteEndElement();
                    }

                }
            }
            catch (Exception ex)
            {
                App.logWriter.WriteLog(string.Format("Entities to XML Writer exception : {0}", ex.Message));
            }
        }

        /// <summary>
        /// Writes the current row's columns as child elements named after the columns. EntityType
        /// must come before Logo in the row, as it does in the Entity schema, because the logo path
        /// is resolved with the type found so far.
        /// </summary>
        public void ExportEntityPartToXMLFile(XmlTextWriter xmlWriter)
        {
            if (sqReader != null && !sqReader.IsClosed)
            {
                int entityType = 0;

                for (int i = 0; i < sqReader.FieldCount; i++)
                {
                    string colName = sqReader.GetName(i);
                    string colValue = sqReader.IsDBNull(i) ? "" : EscapeHTMLText(string.Format("{0}", sqReader.GetValue(i)));

                    switch (colName)
                    {
                        case "EntityType":
                            entityType = sqReader.GetInt32(i);
                            break;

                        case "Logo":
                            // The stored logo value is turned into a library image path for that
                            // entity type and then into a relative URL.
                            colValue = Configuration.GetRelativeURL(Library.GetLibraryImagePath(entityType, colValue));
                            break;

                        default:
                            break;
                    }
                    xmlWriter.WriteStartElement(sqReader.GetName(i));
                    xmlWriter.WriteCData(colValue);
                    xmlWriter.WriteEndElement();
                }
            }
        }

        public void ExportWikiToXMLFile(XmlTextWriter xmlWriter, long entityKey)
        {
            // Writes the first Wiki row for the key. NULL columns become empty elements, and the
            // rest are escaped and wrapped in CDATA.
            if (GetWiki(entityKey))
            {
                xmlWriter.WriteStartElement("Wiki");
                for (int i = 0; i < sqReader.FieldCount; i++)
                {
                    if (sqReader.IsDBNull(i))
                    {
                        xmlWriter.WriteStartElement(sqReader.GetName(i));
                        xmlWriter.WriteEndElement();
                    }
                    else
                    {
                        xmlWriter.WriteStartElement(sqReader.GetName(i));
                        xmlWriter.WriteCData(EscapeHTMLText(string.Format("{0}", sqReader.GetValue(i))));
                        xmlWriter.WriteEndElement();
                    }
                }
                xmlWriter.WriteEndElement();
            }
        }

        /// <summary>
        /// The document root is MediaLibrary, holding Config, then Navigation, then Entity
        /// elements, in UTF-8. Any exception is logged and makes the method return false.
        /// </summary>
        public bool ExportDataToXMLFile(string xmlFile)
        {
            bool returnValue = true;

            try
            {
                using (XmlTextWriter xmlWriter = new XmlTextWriter(xmlFile, System.Text.Encoding.UTF8))
                {
                    xmlWriter.WriteStartDocument();
                    xmlWriter.WriteStartElement("MediaLibrary");

                    ExportConfigNodeToXMLFile(xmlWriter);
                    ExportNavigationNodeToXMLFile(xmlWriter);
                    ExportEntitiesToXMLFile(xmlWriter);

                    xmlWriter.WriteEndElement();
                    xmlWriter.WriteEndDocument();

                    xmlWriter.Flush();
                    xmlWriter.Close();
                }
            }
            catch (Exception ex)
            {
                returnValue = false;
                App.logWriter.WriteLog(string.Format("XML Writer exception : {0}", ex.Message));
            }
            return returnValue;
        }

        public void UpdateHandler(string oldName, string newName)
        {
            // Renames a player across every entity that names it.
            ExecuteData($"UPDATE Entity SET Player = '{EscapeSQLData(newName)}' WHERE Player = '{EscapeSQLData(oldName)}'");
        }

        /// <summary>
        /// An entity is orphaned when its parent folder is gone; the library root (ParentKey 0)
        /// has no row of its own.
        /// </summary>
        public int BuildOrphanedEntities()
        {
            try
            {
                // The table is emptied first, so it reflects only the current scan.
                ExecuteData("DELETE FROM OrphanedEntities");
                ExecuteData("INSERT INTO OrphanedEntities (EntityKey) SELECT EntityKey FROM Entity e WHERE not exists (SELECT EntityKey From Entity p WHERE p.EntityKey = e.ParentKey) AND e.ParentKey <> 0 ");
                // Returns the number of rows found. For example, a row whose ParentKey is 7 when
                // no key 7 exists counts as one. On failure 0 is returned, the same as for a
                // library with no orphans.
                return GetCount("SELECT COUNT(*) FROM OrphanedEntities");
            }
            catch (Exception ex)
            {
                App.logWriter.WriteLog(string.Format("Checking orphaned entities failed : {0}", ex.Message));
            }

            return 0;
        }

        public bool GetWiki(long entityKey)
        {
            if (SelectData($"SELECT * FROM Wiki WHERE EntityKey={entityKey}"))
            {
                // On true, the reader is left on the Wiki row for the caller to read.
                if (sqReader.Read())
                {
                    return true;
                }
            }
            return false;
        }

        public bool UpdateLyrics(long entityKey, string resultLyric)
        {
            string sql = "";

            // Updates the existing Wiki row or inserts one that holds only the lyrics. An empty
            // lyric sets HasLyrics to 0.
            if (GetCount($"SELECT COUNT(*) FROM Wiki WHERE EntityKey = {entityKey}") > 0)
            {
                sql = $@"UPDATE Wiki 
                                          SET Lyrics = '{EscapeSQLData(resultLyric)}'
                                          WHERE EntityKey = {entityKey}";

            }
            else
            {
                sql = $@"INSERT INTO Wiki (EntityKey, Lyrics)
                                           VALUES({entityKey}, '{EscapeSQLData(resultLyric)}')";
            }
            // Keeps Entity.HasLyrics in step with the lyrics, as WikiVM.Update does, for the lyrics badge.
            return ExecuteData(sql) && ExecuteData("UPDATE Entity SET HasLyrics = @HasLyrics WHERE EntityKey = @EntityKey",
                new SQLiteParameter("@HasLyrics", resultLyric.IsEmpty() ? 0 : 1), new SQLiteParameter("@EntityKey", entityKey));
        }
    }
}
