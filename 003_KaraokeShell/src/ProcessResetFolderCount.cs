/*
 * Recomputes each folder's HitCount as the number of non-folder entries beneath it, at any depth,
 * and writes it to the Entity table. Run takes App.mediaLibrary and starts at parentKey. For each
 * level, ResetFolderCounts buffers the child rows, recurses into subfolders, sums the counts and
 * writes the total. For example, a folder with 2 songs and one subfolder of 3 songs gets 3 for the
 * subfolder and 5 for itself.
 */
using System;
using System.Collections.Generic;

namespace KaraokeShell
{
    public class ProcessResetFolderCount : BaseProcess
    {
        /// <summary>
        /// Key of the folder where the recount starts; 0 unless the caller sets it before Run.
        /// </summary>
        public long parentKey = 0;

        public override void Run()
        {
            mediaLibrary = App.mediaLibrary;

            ResetFolderCounts(parentKey);

            Close();
        }

        // folders
        private long ResetFolderCounts(long parentKey = 0, string libPath = "")
        {
            long result = 0;

            if(mediaLibrary.SelectData(String.Format("SELECT EntityKey, EntityType, Name FROM Entity WHERE ParentKey={0}", parentKey)))
            {
                // Rows are copied out before recursing, because each nested call runs its own
                // SelectData on the same mediaLibrary and its sqReader.
                List<LibraryEntity> children = new List<LibraryEntity>();
                while (mediaLibrary.sqReader.Read())
                {
                    // On cancel, 0 is returned at once and this folder's HitCount is not written.
                    if (IsCanceled()) return 0;

                    LibraryEntity entity = new LibraryEntity();
                    entity.entityKey = mediaLibrary.GetLong("EntityKey");
                    entity.entityType = mediaLibrary.GetInt("EntityType");
                    entity.Name = mediaLibrary.GetString("Name");

                    children.Add(entity);
                }

                foreach (LibraryEntity childEntity in children)
                {
                    if (IsCanceled()) return 0;

                    if (childEntity.entityType == MediaLibrary.ENTITY_TYPE_FOLDER) //folder
                    {
                        result += ResetFolderCounts(childEntity.entityKey, libPath + "\\" + childEntity.Name);
                    }
                    else
                    {
                        result++;
                    }
                }
                // libPath is built by joining names with "\\" from the start folder, so the start
                // folder itself reports an empty path.
                StatusMessage(libPath);
            }

            // Written also for a folder without rows, so an emptied folder gets zero.
            mediaLibrary.ExecuteData(String.Format("UPDATE Entity SET HitCount = {0} WHERE EntityKey = {1}", result, parentKey));
            return result;
        }
    }
}
