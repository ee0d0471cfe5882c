/*
 * Walks the library tree under parentKey as a cancellable BaseProcess. For each non-folder entity
 * it works out an artist and a song name according to scrapMethod, then calls
 * downloader.DownloadLyrics. Run first loads the parent entity to get its name and starts the
 * recursion with an empty path. It closes the process when the walk ends. The downloader must be
 * assigned before Run.
 */
using System.Collections.Generic;

using System.Data;
using System.Data.SQLite;
using System.Windows.Controls;

namespace KaraokeShell
{
    public class ProcessLyricsDownloader : BaseProcess
    {
        public string scraperName = "";
        public string scrapMethod = "";
        public string nameFormat = "";

        public bool isTestMode = false;
        public bool isStopOnFailure = false;

        public long parentKey = 0;
        public string parentName = "";

        public bool isScrapNewOnesOnly = false;

        /// <summary>
        /// Run dereferences this field, so it must be set first.
        /// </summary>
        public LyricDownloaders downloader;

        public override void Run()
        {
            mediaLibrary = App.mediaLibrary;

            downloader.isTestMode = this.isTestMode;

            // GetEntity loads the start folder so that its Name becomes the first parentName.
            // Paths are then built from "", which gives values such as "\Folder\Song".
            mediaLibrary.GetEntity(parentKey, true);
            DownloadLyrics(parentKey, "", mediaLibrary.entity.Name, "");

            Close();
        }

        /// <summary>
        /// count_tot counts only the direct subfolders at this level. The recursive call's return
        /// value is not added.
        /// </summary>
        private long DownloadLyrics(long parentKey, string grandParentName = "", string parentName = "", string libPath = "")
        {
            long count_tot = 0;
            string entityPath;

            if (mediaLibrary.SelectData($"SELECT EntityKey, EntityType, Name, Address, MediaType FROM Entity WHERE ParentKey={parentKey}"))
            {
                // Copy so that DB update does not throw exception
                List<LibraryEntity> localEntities = new List<LibraryEntity>();
                // The loop below calls SelectData recursively on the same mediaLibrary, so all
                // rows are read into a list before any of them is processed.
                while (mediaLibrary.sqReader.Read())
                {
                    // Cancelling returns the partial count.
                    if (IsCanceled())
                        return count_tot;

                    LibraryEntity entity = new LibraryEntity();
                    entity.entityKey = mediaLibrary.GetLong("EntityKey");
                    entity.entityType = mediaLibrary.GetInt("EntityType");
                    entity.Name = mediaLibrary.GetString("Name");
                    entity.Address = mediaLibrary.GetString("Address");
                    entity.mediaType = mediaLibrary.GetString("MediaType");

                    localEntities.Add(entity);
                }

                // Download lyrics from only media entities
                foreach (LibraryEntity entity in localEntities)
                {
                    if (IsCanceled())
                        return count_tot;

                    if (entity.entityType == MediaLibrary.ENTITY_TYPE_FOLDER)
                    {
                        // This is a folder, go through recursively
                        count_tot++;
                        entityPath = libPath + "\\" + entity.Name;
                        // Each level passes its own parentName down as the next level's
                        // grandParentName.
                        DownloadLyrics(entity.entityKey, parentName, entity.Name, entityPath);
                    }
                    else
                    {
                        entityPath = libPath + "\\" + entity.Name;
                        StatusMessage(entityPath);
                        // Example: a file "Song" in folder "Artist", which sits in "Root". FL_A
                        // uses artist "Artist", FL_A_A uses "Root", and both use the entity name
                        // as the song. FL_AA parses the folder name, and ENTITY parses the file
                        // name with nameFormat. Any other value downloads nothing.
                        switch (scrapMethod)
                        {
                            case "FL_A":
                                DownloadEntityLyrics(entity.entityKey, entityPath, parentName, entity.Name);
                                break;
                            case "FL_AA":
                                // ParseEntityName fills the shared App.utils.artistName and
                                // songName fields, so they are read right after a successful
                                // parse. A failed parse skips the entity.
                                if (App.utils.ParseEntityName(nameFormat, parentName))
                                    DownloadEntityLyrics(entity.entityKey, entityPath, App.utils.artistName, entity.Name);
                                break;
                            case "FL_A_A":
                                DownloadEntityLyrics(entity.entityKey, entityPath, grandParentName, entity.Name);
                                break;
                            case "ENTITY":
                                if (App.utils.ParseEntityName(nameFormat, entity.Name))
                                    DownloadEntityLyrics(entity.entityKey, entityPath, App.utils.artistName, App.utils.songName);
                                break;
                            default:
                                break;
                        }
                    }
                }
            }

            return count_tot;
        }

        private bool DownloadEntityLyrics(long entityKey, string libPath, string artistName, string songName)
        {
            // Only an existing Wiki row with non-empty Lyrics counts as done. Such an entity is
            // logged and reported as a success without downloading.
            if (isScrapNewOnesOnly && App.mediaLibrary.GetCount($"SELECT COUNT(*) FROM Wiki WHERE EntityKey = {entityKey} AND Lyrics <> '' ") > 0)
            {
                logWriter.WriteLog($"Song has lyrics already, Key : {entityKey}, Name : {libPath}");
                return true;
            }

            bool res = downloader.DownloadLyrics(entityKey, libPath, artistName, songName);
            // Close is called only on a failed download with isStopOnFailure set. The result is
            // still returned, and DownloadLyrics does not use it.
            if (!res && isStopOnFailure)
            {
                Close();
            }

            return res;
        }
    }
}
