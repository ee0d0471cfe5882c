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
