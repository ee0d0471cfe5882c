/*
 * Fills the transliterated columns NameTL and DescriptionTL for every entity below a parent,
 * recursing through folders. Each level first buffers its direct children, because the recursive
 * queries and the updates go through the same mediaLibrary and its sqReader. Subfolders are
 * finished before the folder's own row is updated, so the tree is written bottom-up. A cancel
 * returns at once without calling Close.
 */
using System.Collections.Generic;

namespace KaraokeShell
{
	public class ProcessTransliterate : BaseProcess
    {
        public long parentKey;

        /// <summary>
        /// Main thread process run
        /// </summary>
        public override void Run()
        {
			mediaLibrary = App.mediaLibrary;
			
            ProcessTransliterateRun(parentKey);

            Close();
        }

        /// <summary>
        /// Process all entity recursively
        /// </summary>
        /// <param name="parentKey"></param>
        /// <param name="libPath"></param>
        private void ProcessTransliterateRun(long parentKey = 0, string libPath="")
        {
            // The path is built from names only for the status text and starts empty at the root:
            // folder A under the root and B inside it give \A\B.
            if (mediaLibrary.SelectData(string.Format("SELECT EntityKey, EntityType, Name, Description, NameTL, DescriptionTL FROM Entity WHERE ParentKey={0}", parentKey)))
            {
                List<LibraryEntity> childEntities = new List<LibraryEntity>();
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
                    childEntity.NameTL = mediaLibrary.GetString("NameTL");
                    childEntity.Description = mediaLibrary.GetString("Description");
                    childEntity.DescriptionTL = mediaLibrary.GetString("DescriptionTL");
                    childEntities.Add(childEntity);
                }
                foreach (LibraryEntity childEntity in childEntities)
                {
                    if (this.IsCanceled())
                    {
                        return;
                    }
                    // The status shows the path of the folder whose children are being handled,
                    // not the child's own name.
                    this.StatusMessage(libPath);

                    if (childEntity.entityType == MediaLibrary.ENTITY_TYPE_FOLDER)
                    {
                        ProcessTransliterateRun(childEntity.entityKey, libPath + "\\" + childEntity.Name);
                    }
                    childEntity.NameTL = Transliterate.Unidecode(childEntity.Name);
                    childEntity.DescriptionTL = Transliterate.Unidecode(childEntity.Description);
                    // Note the placeholder order: {0} is the key in the WHERE clause, while {1}
                    // and {2} are the escaped transliterations.
                    mediaLibrary.ExecuteData(string.Format("UPDATE Entity SET NameTL='{1}', DescriptionTL='{2}' WHERE EntityKey = {0}"
						, childEntity.entityKey
						, mediaLibrary.EscapeSQLData(childEntity.NameTL)
						, mediaLibrary.EscapeSQLData(childEntity.DescriptionTL)
                        )
					);
                }
            }
        }
    }
}
