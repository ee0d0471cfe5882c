using System.Data;
using System.Windows;
using System.Windows.Controls;


namespace KaraokeShell
{
    /// <summary>
    /// Chooses how a library entry is drawn: the compact template when shown in the ComboBox's
    /// selection box, the expanded one for items in the open drop-down list.
    /// </summary>
    public class LibrariesComboTemplateSelector : System.Windows.Controls.DataTemplateSelector
    {
        public override System.Windows.DataTemplate SelectTemplate(
            object item,
            System.Windows.DependencyObject container)
        {
            // Assumes WPF always passes a ContentPresenter here; any other container throws an
            // InvalidCastException.
            System.Windows.Controls.ContentPresenter presenter =
                (System.Windows.Controls.ContentPresenter)container;

            // Only the selected-item presenter has the ComboBox itself as templated parent;
            // drop-down items sit inside ComboBoxItems, so they fall through.
            if (presenter.TemplatedParent is System.Windows.Controls.ComboBox)
            {
                return
                    (System.Windows.DataTemplate)
                    presenter.FindResource("LibrariesComboCollapsed");
            }
   
            return
                (System.Windows.DataTemplate)
                presenter.FindResource("LibrariesComboExpanded");
        }
    }
    
    /// <summary>
    /// The kinds of library tree node, kept in NodeData.NodeType. All are negative, and a virtual
    /// node (one that is no folder) also takes its kind as EntityKey, so the media list can tell
    /// it from a real folder by a negative key. ucMediaList relies on Favorities = -1 and
    /// Folder = -14, the only kind whose entities may be copied.
    /// </summary>
    public static class EntityType
    {
        public const int Favorities       = -1;
        public const int TopPlayed        = -2;
        public const int RecentlyPlayed   = -3;
        public const int NewlyAdded       = -4;
        public const int FullLibrary      = -5;
        public const int SearchResult     = -6;
        public const int MissingFiles     = -7;
        public const int ExcludedMedias   = -8;
        public const int OrphanedEntities = -9;
        public const int Library          = -13;
        public const int Folder           = -14;
    }

    public class NodeData
    {
        #region Variables
        public string LastQuery = string.Empty;
        public string Filter = string.Empty;
        public int NodeType;
        public int LibraryKey;          // the container we are loading from
        public long EntityKey;         // this tells us what seperates a folder from another folder
        public bool FoldersLoaded;      // have we load all folders
        public bool EntitiesLoaded;     // have we loaded the first batch of entites (songs)
        public long CurrentPos;        // current page index
        public long TotalCount;         // total number of songs within this folder
        /// <summary>
        /// Overwritten by the constructor, so this initial 10 is never what a new node keeps.
        /// </summary>
        public int DisplayCount = 10;   // number of entries to display per page
        #endregion

        #region Constructor
        public NodeData()
        {         
            FoldersLoaded = false;
            EntitiesLoaded = false;

            DisplayCount = App.config.GetConfigInt("/Configuration/LibraryEditor/PageCount");
            // Zero or negative page sizes from settings fall back to 25 entries per page.
            if (DisplayCount < 1)
            {
                DisplayCount = 25;
            }
        }
        #endregion
    }
}
