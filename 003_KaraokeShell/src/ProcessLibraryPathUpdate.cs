/*
 * Rewrites the stored library path of every entity below a given folder, walking the folder tree
 * depth first. Run starts from that folder's own path. Each level stores the parent path on all
 * its direct children before descending into subfolders with the folder name appended. A cancel
 * returns early without calling Close.
 */
namespace KaraokeShell
{
    public class ProcessLibraryPathUpdate : BaseProcess
    {

        public long parentKey;

        /// <summary>
        /// Main thread process run
        /// </summary>
        public override void Run()
        {
            mediaLibrary = App.mediaLibrary;

            // The folder at parentKey is not itself updated, because the UPDATE only matches rows
            // whose ParentKey is the given key; only its descendants are rewritten.
            UpdateLibraryPath(parentKey, mediaLibrary.GetLibraryPath(parentKey, true));

            Close();
        }

        /// <summary>
        /// Process all selected media
        /// </summary>
        /// <param name="parentKey"></param>
        /// <param name="libPath"></param>
        private void UpdateLibraryPath(long parentKey = 0, string libPath = "")
        {
            this.StatusMessage(libPath);

            if (mediaLibrary.SelectData(string.Format("SELECT EntityKey, EntityType, Name FROM Entity WHERE ParentKey={0}", parentKey)))
            {
                // Children are read into a list first because the UPDATE and the recursive calls
                // run further queries on the same mediaLibrary while sqReader is being read.
                System.Collections.Generic.List<LibraryEntity> childEntities = new System.Collections.Generic.List<LibraryEntity>();
                while (mediaLibrary.sqReader.Read())
                {
                    // exit if cancelled
                    if (this.IsCanceled())
                    {
                        return;
                    }

                    LibraryEntity childEntity = new LibraryEntity();
                    childEntity.entityKey = mediaLibrary.GetLong("EntityKey");
                    childEntity.entityType = mediaLibrary.GetInt("EntityType");
                    childEntity.Name = mediaLibrary.GetString("Name");
                    childEntities.Add(childEntity);
                }
                mediaLibrary.ExecuteData(string.Format("UPDATE Entity SET LibraryPath = '{0}' WHERE ParentKey = {1}",
                                                        App.mediaLibrary.EscapeSQLData(libPath), parentKey));
                foreach (LibraryEntity childEntity in childEntities)
                {
                    // exit if cancelled
                    if (this.IsCanceled())
                    {
                        return;
                    }

                    if (childEntity.entityType == MediaLibrary.ENTITY_TYPE_FOLDER)
                    {
                        // Example: with libPath C:\Music and a child folder Pop, that folder's
                        // children get C:\Music\Pop. Non-folder children were already updated by
                        // the UPDATE above.
                        UpdateLibraryPath(childEntity.entityKey, libPath + "\\" + childEntity.Name);
                    }
                }
            }
        }
    }
}
