/*
 * Walks the library tree under parentKey and asks the Scrapers instance to scrape folders or
 * entries, as chosen by scrapMethod. The caller sets the public fields, including scraper, before
 * calling Run. The walking overload returns how many subfolders it found, and a result of zero
 * marks a leaf folder to scrape. The four-or-more-argument overload does each single scrape,
 * skipping already-scraped keys when isScrapNewOnesOnly is set and calling Close on failure when
 * isStopOnFailure is set.
 */
using System;
using System.Collections.Generic;

namespace KaraokeShell
{
    public class ProcessScraper : BaseProcess
    {
        public string scraperName = "";
        public bool isTestMode = false;
        public bool isStopOnFailure = false;
        public long parentKey = 0;
        public bool isScrapNewOnesOnly = false;
        /// <summary>
        /// Handled codes are "FL_A", "FL_AA" and "FL_A_A" for folders and "ENTITY" for non-folder
        /// entries. Any other value walks the tree but scrapes nothing.
        /// </summary>
        public string scrapMethod = "";
        /// <summary>
        /// Passed to App.utils.ParseEntityName to split a name into artistName and albumName.
        /// </summary>
        public string nameFormat = "";
        public string parentName = "";

        /// <summary>
        /// Must be assigned before Run, which sets its isTestMode straight away.
        /// </summary>
        public Scrapers scraper;

        public override void Run()
        {
            mediaLibrary = App.mediaLibrary;
            scraper.isTestMode = isTestMode;

            // parentName is the name the top-level children see as their parent, which matters for
            // "FL_A_A".
            ScrapEntity(parentKey, parentName);

            Close();
        }

        // folders
        private long ScrapEntity(long parentKey, string parentName = "", string libPath = "")
        {
            // Only folder children are counted, so 0 means "no subfolders", even when the folder
            // holds songs.
            long result = 0;

            if (mediaLibrary.SelectData(String.Format("SELECT EntityKey, EntityType, Name, Address, MediaType FROM Entity WHERE ParentKey={0}", parentKey)))
            {
                List<LibraryEntity> children = new List<LibraryEntity>();
                // Buffered before the loop below, because the nested ScrapEntity calls issue their
                // own SelectData on the same mediaLibrary.
                while (mediaLibrary.sqReader.Read())
                {
                    if (IsCanceled()) return result;

                    LibraryEntity entity = new LibraryEntity();
                    entity.entityKey = mediaLibrary.GetLong("EntityKey");
                    entity.entityType = mediaLibrary.GetInt("EntityType");
                    entity.Name = mediaLibrary.GetString("Name");
                    entity.Address = mediaLibrary.GetString("Address");
                    entity.mediaType = mediaLibrary.GetString("MediaType");

                    children.Add(entity);
                }

                foreach (LibraryEntity childEntity in children)
                {
                    if (IsCanceled()) return result;

                    if (childEntity.entityType == MediaLibrary.ENTITY_TYPE_FOLDER) //folder
                    {
                        // Counted before recursing, so the caller sees this folder as a subfolder
                        // whatever its contents.
                        result++;

                        string sPath = libPath + "\\" + childEntity.Name;
                        long chResult = ScrapEntity(childEntity.entityKey, childEntity.Name, sPath);
                        // Example: in Artist\Album, where Album holds only songs, Album returns 0
                        // and is scraped. Artist returns 1 and is not scraped by this branch.
                        if (chResult == 0) //scrap if no child entities
                        {
                            StatusMessage(sPath);
                            switch (scrapMethod)
                            {
                                case "FL_A":
                                    // On true, ParseEntityName leaves the parsed names in
                                    // App.utils.artistName and albumName. On false, the folder is
                                    // skipped.
                                    if (App.utils.ParseEntityName(nameFormat, childEntity.Name))
                                    {
                                        // Four or more arguments select the bool overload below,
                                        // which performs a single scrape.
                                        ScrapEntity(childEntity.entityKey, sPath, "folder", App.utils.artistName);
                                    }
                                    break;
                                case "FL_AA":
                                    if (App.utils.ParseEntityName(nameFormat, childEntity.Name))
                                    {
                                        ScrapEntity(childEntity.entityKey, sPath, "folder", App.utils.artistName, App.utils.albumName);
                                    }
                                    break;
                                case "FL_A_A":
                                    // The parent folder is scraped as the artist under parentName,
                                    // then the leaf as the album of that artist. The parent is
                                    // passed again for every leaf subfolder it has.
                                    ScrapEntity(parentKey, libPath, "folder", parentName);
                                    ScrapEntity(childEntity.entityKey, sPath, "folder", parentName, childEntity.Name);
                                    break;
                            }
                        }
                    }
                    else //entity
                    {
                        // For "ENTITY", each non-folder entry whose name parses is scraped with
                        // entity type "entity", using the parsed artist and album.
                        if (scrapMethod == "ENTITY")
                        {
                            if (App.utils.ParseEntityName(nameFormat, childEntity.Name))
                            {
                                string sPath = libPath + "\\" + childEntity.Name;
                                StatusMessage(sPath);
                                ScrapEntity(childEntity.entityKey, sPath, "entity", App.utils.artistName, App.utils.albumName);
                            }
                        }
                    }

                }
            }
            return result;
        }

        // path points album, entity points song
        private bool ScrapEntity(long entityKey, string libPath, string entityType, string param1, string param2 = "", string param3 = "")
        {
            //scrap new ones only
            if(isScrapNewOnesOnly && App.mediaLibrary.GetCount(String.Format("SELECT COUNT(*) FROM Wiki WHERE EntityKey = {0}", entityKey)) > 0)
            {
                // Any Wiki row for the key counts as already scraped. It is logged and reported as
                // success.
                logWriter.WriteLog(String.Format("Entity scraped before, Key : {0}, Name : {1}", entityKey, libPath));
                return true;
            }

            bool success = scraper.ScrapEntity(scraperName, entityKey, libPath, entityType, param1, param2, param3);
            // The failure result is still returned to the walking overload after Close.
            if (!success && isStopOnFailure) Close();

            return success;
        }
    }
}
