/*
 * Writes the split song and artist names back to the library. Each row that is both flagged as
 * changed and included has its Name set to SongName and its Description set to ArtistName. Status
 * shows a running count against totalMedias, e.g. 3/10 followed by the original name. A cancel
 * returns without calling Close.
 */
using System.Collections.ObjectModel;

namespace KaraokeShell
{
    public class ProcessNameSplit : BaseProcess
    {
        public ObservableCollection<NameSplitVM> splitList;
        public int totalMedias;

        /// <summary>
        /// Main thread process run
        /// </summary>
        public override void Run()
        {
            mediaLibrary = App.mediaLibrary;

            int mediaCount = 0;
            foreach (NameSplitVM item in splitList)
            {
                // exit if cancelled
                if (this.IsCanceled())
                {
                    return;
                }
                if (item.IsAffected && item.IsIncluded)
                {
                    mediaCount += 1;
                    // The flag is cleared before the write, so an item handled in this run is not
                    // picked up again by a later run.
                    item.IsAffected = false;
                    // exit if cancelled
                    if (this.IsCanceled())
                    {
                        return;
                    }
                    this.StatusMessage(string.Format("{0}/{1} {2}", mediaCount, totalMedias, item.OriginalName));

                    App.mediaLibrary.ExecuteData(string.Format("UPDATE Entity Set Name='{0}', Description = '{1}' WHERE EntityKey = {2}",
                                                App.mediaLibrary.EscapeSQLData(item.SongName),
                                                App.mediaLibrary.EscapeSQLData(item.ArtistName),
                                                item.EntityKey));
                }
            }
            Close();
        }
    }
}
