/*
 * Applies the renamer's results to the library, one affected item at a time. renameArtist picks
 * the target: when it is set, the new text goes to Description and OriginalArtist; otherwise it
 * goes to Name and OriginalName. A cancel returns before Close, leaving any unvisited items still
 * flagged.
 */
using System.Collections.ObjectModel;

namespace KaraokeShell
{
    public class ProcessRenamer : BaseProcess
    {
        public ObservableCollection<RenamerMediaVM> renameList;
        /// <summary>
        /// Used only as the denominator of the progress text; the counter counts affected items,
        /// not the list size.
        /// </summary>
        public int totalMedias;
        public bool renameArtist;

        /// <summary>
        /// Main thread process run
        /// </summary>
        public override void Run()
        {
            mediaLibrary = App.mediaLibrary;

            int mediaCount = 0;
            foreach (RenamerMediaVM item in renameList)
            {
                // exit if cancelled
                if (this.IsCanceled())
                {
                    return;
                }
                if (item.IsAffected)
                {
                    mediaCount += 1;
                    item.IsAffected = false;
                    // exit if cancelled
                    if (this.IsCanceled())
                    {
                        return;
                    }
                    this.StatusMessage(string.Format("{0}/{1} {2}", mediaCount, totalMedias, item.OriginalName));
                    // A blank RenamedAs still counts and clears the flag, but writes nothing, so
                    // the stored value stays as it was.
                    if (!string.IsNullOrWhiteSpace(item.RenamedAs))
                    {
                        if (renameArtist)
                        {
                            App.mediaLibrary.ExecuteData(string.Format("UPDATE Entity Set Description='{0}' WHERE EntityKey = {1}",
                                                    App.mediaLibrary.EscapeSQLData(item.RenamedAs),
                                                    item.EntityKey));
                            // The view model's original value is set to the new one after the
                            // write, so the list shows what the database now holds.
                            item.OriginalArtist = item.RenamedAs;
                        }
                        else
                        {
                            App.mediaLibrary.ExecuteData(string.Format("UPDATE Entity Set Name='{0}' WHERE EntityKey = {1}",
                                                        App.mediaLibrary.EscapeSQLData(item.RenamedAs),
                                                        item.EntityKey));
                            item.OriginalName = item.RenamedAs;
                        }
                    }
                }
            }
            Close();
        }
    }
}
