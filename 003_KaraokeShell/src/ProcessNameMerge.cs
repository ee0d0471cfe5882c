/*
 * Renames media entries in bulk. Run walks mergeList and writes the new name of each entry marked
 * both affected and included to the Entity table, reporting progress to the wait dialog.
 * Cancellation is checked before each entry and again before its update. A cancelled run returns
 * without calling Close.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace KaraokeShell
{
    public class ProcessNameMerge : BaseProcess
    {
        public ObservableCollection<NameMergeVM> mergeList;
        /// <summary>
        /// Set by the caller and used only as the denominator in the progress text.
        /// </summary>
        public int totalMedias;

        public override void Run()
        {
            this.mediaLibrary = App.mediaLibrary;
            // merge changes
            int processed = 0;
            foreach ( NameMergeVM nameMergeVM in mergeList)
            {
                if (IsCanceled())
                {
                    return;
                }

                if (nameMergeVM.IsAffected && nameMergeVM.IsIncluded)
                {
                    // Counts only the entries that are written, so the message reads, for example,
                    // "3/10 Old Name".
                    processed++;

                    // The flag is cleared before the update runs.
                    nameMergeVM.IsAffected = false;  //reset

                    if (IsCanceled())
                    {
                        return;
                    }


                    StatusMessage(string.Format("{0}/{1} {2}", processed, totalMedias, nameMergeVM.OriginalName));
                    // The new name is escaped before it goes into the quoted SQL literal.
                    App.mediaLibrary.ExecuteData(string.Format("UPDATE Entity Set Name='{0}' WHERE EntityKey = {1}", App.mediaLibrary.EscapeSQLData(nameMergeVM.NewSongName), nameMergeVM.EntityKey));
                }
            }

            Close();
        }
    }
}
