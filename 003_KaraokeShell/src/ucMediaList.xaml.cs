/*
 * Shows the media entities of the library tree's selected node in a paged, filterable list view,
 * and turns the list's context menu, keys and drags into library actions. Most shared state lives
 * on the owning LibraryTree: the item collection, the selected node and entity, the copy and paste
 * markers and the drag flags. InitControl must therefore set that parent before any event runs.
 * Menu handlers read the entity that ContextMenuOpening or KeyDown stored on the parent. Several
 * of them open a dialog owned by the parent and, when it returns a result other than false, reload
 * the node's media. Navigation changes the node's CurrentPos, DisplayCount or Filter, rebuilds the
 * collection, then refreshes the pager through UpdateControls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Controls.Primitives;

namespace KaraokeShell
{
    public partial class ucMediaList : UserControl
    {
        /// <summary>
        /// True while UpdateControls sets the pager controls, so cbPageSelector_SelectionChanged
        /// ignores those changes instead of rebuilding the collection a second time.
        /// </summary>
        private bool IsLoading;
        /// <summary>
        /// What a drag from the list carries, kept apart from parent.copiedEntities, which holds
        /// the songs copied for Paste.
        /// </summary>
        private MediaEntityVM[] dragEntities;

        /// <summary>
        /// Forwards the parent's view model; it can only be read after InitControl has set parent,
        /// and the font bindings below use it as their source.
        /// </summary>
        public LibraryTreeVM libraryTreeVM
        {
            get { return parent.libraryTreeVM; }
        }

        /// <summary>
        /// Set once by InitControl; nearly every handler dereferences it, so no event may fire
        /// before InitControl.
        /// </summary>
        public LibraryTree parent;

        #region Interface

        /// <summary>
        /// Only builds the XAML; the list has no items or bindings until InitControl runs.
        /// </summary>
        public ucMediaList()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Wires the list to the parent's media collection, binds font family and size two-way to
        /// the tree settings, fills the page size box from the configuration and restores the saved
        /// column layout.
        /// </summary>
        public void InitControl(LibraryTree _parent)
        {
            parent = _parent;

            lwMediaList.ItemsSource = parent.mediaListVM;

            BindingOperations.SetBinding(lwMediaList, ListView.FontFamilyProperty, new Binding()
            {
                Source = libraryTreeVM,
                Path = new PropertyPath("TreeFontFamily"),
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
            });
            BindingOperations.SetBinding(lwMediaList, ListView.FontSizeProperty, new Binding()
            {
                Source = libraryTreeVM,
                Path = new PropertyPath("TreeTextSize"),
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
            });

            cbPageCount.Text = App.config.GetConfig("/Configuration/LibraryEditor/PageCount", "");

            // Restores what SaveSettings stored, keyed by header text; a column with no saved
            // setting keeps its XAML width and place. Moving the columns in saved order, each to
            // its position, rebuilds that order.
            GridViewColumnCollection gridViewColumnCollection = (lwMediaList.View as GridView).Columns;
            // Each column's sort key is its saved Index, or its current index when nothing is
            // saved. For example, columns A, B, C saved at 2, 0, 1 sort to B, C, A; the loop then
            // moves B to 0, C to 1 and A to 2.
            List<GridViewColumn> savedOrder = gridViewColumnCollection.OrderBy(column =>
                Convert.ToInt32(App.config.GetSetting(string.Format("MediaList.{0}", column.Header.ToString()), "Index", gridViewColumnCollection.IndexOf(column).ToString()))).ToList();
            for (int index = 0; index < savedOrder.Count; index++)
            {
                // A column with no saved width keeps the width it already has, because that width
                // is passed as the default.
                savedOrder[index].Width = Convert.ToDouble(App.config.GetSetting(string.Format("MediaList.{0}", savedOrder[index].Header.ToString()), "Width", savedOrder[index].Width.ToString()));
                gridViewColumnCollection.Move(gridViewColumnCollection.IndexOf(savedOrder[index]), index);
            }
        }

        #endregion

        #region ListView Events

        /// <summary>
        /// Marking the event handled stops the menu from opening, which happens when no node is
        /// selected or the list is empty.
        /// </summary>
        private void lwMediaList_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            if (parent.selectedNodeData == null || lwMediaList.Items.Count < 1)
            {
                e.Handled = true;
                return;
            }

            // Paste depends only on the parent's clipboard state, not on the list selection, so it
            // is set before the selection branches.
            menuListViewPaste.IsEnabled = parent.IsPastePossible(false);

            if (lwMediaList.SelectedIndex > -1)
            {
                // Stored on the parent because the Play, Edit, Scrap and Lyrics handlers read
                // parent.selectedEntity rather than the list.
                parent.selectedEntity = (MediaEntityVM)lwMediaList.SelectedItem;

                // A folder entry cannot be played or marked as a favorite; it can still be edited,
                // deleted or copied.
                if (parent.selectedEntity.entityType == MediaLibrary.ENTITY_TYPE_FOLDER)
                {
                    menuListViewPlay.IsEnabled = false;
                    menuListViewEdit.IsEnabled = true;
                    menuListViewFavorite.IsEnabled = false;
                    menuListViewDelete.IsEnabled = (lwMediaList.SelectedItems.Count > 0);
                    menuListViewCopy.IsEnabled = (lwMediaList.SelectedItems.Count > 0);
                }
                else
                {
                    menuListViewPlay.IsEnabled = (lwMediaList.SelectedItems.Count == 1);
                    menuListViewEdit.IsEnabled = (lwMediaList.SelectedItems.Count > 0);
                    // Marking as a favorite is offered everywhere except inside the favorites node
                    // itself, where the entries already are favorites.
                    menuListViewFavorite.IsEnabled = !(parent.selectedNodeData.NodeType == EntityType.Favorities);
                    menuListViewDelete.IsEnabled = (lwMediaList.SelectedItems.Count > 0);
                    menuListViewCopy.IsEnabled = (lwMediaList.SelectedItems.Count > 0);
                    menuListViewRename.IsEnabled = (lwMediaList.SelectedItems.Count > 0);
                }
            }
            else
            {
                menuListViewPlay.IsEnabled = false;
                menuListViewEdit.IsEnabled = false;
                menuListViewFavorite.IsEnabled = false;
                menuListViewDelete.IsEnabled = false;
                menuListViewCopy.IsEnabled = false;
            }
        }

        /// <summary>
        /// Plays the entity stored by ContextMenuOpening or KeyDown, not the list's current item,
        /// and does nothing for a folder.
        /// </summary>
        private void menuListViewPlay_Click(object sender, RoutedEventArgs e)
        {
            if (lwMediaList.SelectedItems.Count > 0)
            {
                if (parent.selectedEntity.entityType == MediaLibrary.ENTITY_TYPE_FOLDER) return;

                WebRequestHandler webRequest = new WebRequestHandler();
                QueueHandler.StartPlay(App.selectedLibrary.LibraryKey, parent.selectedEntity.entityKey, "");
            }
        }

        /// <summary>
        /// The overlay is shown before any dialog opens, and the finally block hides it even when a
        /// dialog throws or the method leaves early.
        /// </summary>
        private void menuListViewEdit_Click(object sender, RoutedEventArgs e)
        {
            if (lwMediaList.SelectedItems.Count < 1) return;
            try
            {
                parent.ShowOverlayAsync();
                if (parent.selectedEntity.entityType == MediaLibrary.ENTITY_TYPE_FOLDER)
                {
                    // The folder dialog receives the parent key and the entity key; its result is
                    // not checked, so the list is not reloaded after it.
                    DialogFolder f = new DialogFolder(parent.selectedEntity.parentKey, parent.selectedEntity.entityKey);
                    f.Owner = parent;
                    f.ShowDialog();
                }
                else
                {
                    // One selected media item opens the full editor; two or more open the
                    // multi-edit dialog with the whole selection.
                    if (lwMediaList.SelectedItems.Count == 1)
                    {
                        DialogMedia f = new DialogMedia(parent.selectedEntity, 0L);
                        f.Owner = parent;
                        bool? result = f.ShowDialog();
                        // A result of true or null both trigger the reload; only an explicit false
                        // skips it.
                        if (result != false)
                        {
                            parent.libraryTree.LoadTreeNodeMedias(true);
                        }
                    }
                    else
                    {
                        DialogMultiEdit f = new DialogMultiEdit(lwMediaList.SelectedItems);
                        f.Owner = parent;
                        bool? result = f.ShowDialog();
                        if (result != false)
                        {
                            parent.libraryTree.LoadTreeNodeMedias(true);
                        }
                    }
                }
            }
            finally
            {
                parent.HideOverlayAsync();
            }
        }

        private void menuListViewFavorite_Click(object sender, RoutedEventArgs e)
        {
            if (lwMediaList.SelectedItems.Count > 0)
            {
                for (int i = 0; i < lwMediaList.SelectedItems.Count; i++)
                {
                    parent.selectedEntity = (MediaEntityVM)lwMediaList.SelectedItems[i];
                    App.mediaLibrary.ChangeFavorities(parent.selectedEntity.entityKey.ToString(), 1);
                }
                // The node's media are reloaded once, after every selected item is marked, as a
                // reload clears the selection.
                parent.libraryTree.LoadTreeNodeMedias(true);
            }
        }

        /// <summary>
        /// Removes the selection from the view. Inside the favorites node it only clears the
        /// favorite flag, without asking. Anywhere else it first asks through DialogDelete.
        /// </summary>
        private void menuListViewDelete_Click(object sender, RoutedEventArgs e)
        {
            if (lwMediaList.SelectedItems.Count < 1) return;
            try
            {
                parent.ShowOverlayAsync();
                if (parent.selectedNodeData != null && parent.selectedNodeData.NodeType == EntityType.Favorities)
                {
                    for (int i = 0; i < lwMediaList.SelectedItems.Count; i++)
                    {
                        parent.selectedEntity = (MediaEntityVM)lwMediaList.SelectedItems[i];
                        // Passing 0 clears the favorite flag that menuListViewFavorite_Click sets
                        // with 1, so the media item stays in the library.
                        App.mediaLibrary.ChangeFavorities(parent.selectedEntity.entityKey.ToString(), 0);
                    }
                }
                else
                {
                    DialogDelete f = new DialogDelete();
                    if (lwMediaList.SelectedItems.Count == 1)
                    {
                        parent.selectedEntity = (MediaEntityVM)lwMediaList.SelectedItem;
                        f.InitDialog(parent.selectedEntity.entityKey, parent.selectedEntity.mediaName);
                    }
                    else
                    {
                        f.InitDialog(lwMediaList.SelectedItems);
                    }
                    f.Owner = parent;
                    bool? result = f.ShowDialog();
                    // A cancelled dialog returns here, and the finally block still hides the
                    // overlay.
                    if (result == false) return;
                }
                while(lwMediaList.SelectedItems.Count > 0) parent.mediaListVM.Remove((MediaEntityVM)lwMediaList.SelectedItem);
            }
            finally
            {
                parent.HideOverlayAsync();
            }
        }

        /// <summary>
        /// Marks the clipboard as holding entities and records the tree node they came from; paste
        /// uses that node to refuse same-node and non-folder sources.
        /// </summary>
        private void menuListViewCopy_Click(object sender, RoutedEventArgs e)
        {
            parent.copiedElement = "ENTITY";
            parent.copiedNodeData = (NodeData)parent.selectedTreeNode.Tag;
            parent.copiedEntities = new MediaEntityVM[lwMediaList.SelectedItems.Count];
            // Copies the selection into a new array, so later selection changes do not alter what
            // will be pasted.
            lwMediaList.SelectedItems.CopyTo(parent.copiedEntities, 0);
        }

        /// <summary>
        /// Moves the copied entities into the currently selected tree node through
        /// DialogMoveFolder.
        /// </summary>
        private void menuListViewPaste_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                parent.pasteNodeData = (NodeData)parent.selectedTreeNode.Tag;
                // Pasting into the node the entities came from would move nothing, so it returns
                // at once.
                if (parent.copiedNodeData == parent.pasteNodeData) return;
                // Only entities copied from a folder node can be pasted.
                if (parent.copiedNodeData.NodeType != EntityType.Folder) return;

                if (parent.copiedElement == "ENTITY")
                {
                    DialogMoveFolder f = new DialogMoveFolder();
                    f.InitDialog(parent.copiedEntities, parent.pasteNodeData.EntityKey);
                    f.Owner = parent;
                    bool? result = f.ShowDialog();
                    if (result != false)
                    {
                        parent.libraryTree.LoadTreeNodeMedias(true);
                    }
                }
            }
            finally
            {
                // Whether the paste moved anything or returned early, the markers are cleared, so
                // each copy serves a single paste attempt; copiedEntities itself is left as it
                // was.
                parent.copiedNodeData = null;
                parent.pasteNodeData = null;
                parent.copiedElement = "";
            }
        }

        /// <summary>
        /// Runs the scraper for the stored entity and reloads only when ScrapWiki reports true;
        /// folders are skipped.
        /// </summary>
        private void menuListViewScrap_Click(object sender, RoutedEventArgs e)
        {
            if (lwMediaList.SelectedItems.Count > 0)
            {
                if (parent.selectedEntity.entityType == MediaLibrary.ENTITY_TYPE_FOLDER) return;
                DialogScraper f = new DialogScraper(parent.selectedEntity.entityKey);
                if (f.ScrapWiki(parent))
                {
                    parent.libraryTree.LoadTreeNodeMedias(true);
                }
            }
        }

        /// <summary>
        /// Opens the batch lyrics dialog for the stored entity; no reload follows it.
        /// </summary>
        private void menuListViewLyrics_Click(object sender, RoutedEventArgs e)
        {
            if (lwMediaList.SelectedItems.Count > 0)
            {
                if (parent.selectedEntity.entityType == MediaLibrary.ENTITY_TYPE_FOLDER) return;
                DialogLyricsBatch f = new DialogLyricsBatch(parent.selectedEntity.entityKey);
                f.Owner = parent;
                f.ShowDialog();
            }
        }

        private void menuListViewRename_Click(object sender, RoutedEventArgs e)
        {
            if (lwMediaList.SelectedItems.Count > 0)
            {
                try
                {
                    parent.ShowOverlayAsync();

                    // The renamer receives every selected item, not just the stored entity.
                    DialogRenamer f = new DialogRenamer(lwMediaList.SelectedItems);
                    f.Owner = parent;
                    bool? result = f.ShowDialog();
                    if (result != false)
                    {
                        parent.libraryTree.LoadTreeNodeMedias(true);
                    }
                }
                finally
                {
                    parent.HideOverlayAsync();
                }
            }
        }

        /// <summary>
        /// Stores the current item on the parent first, because the menu handlers called below read
        /// parent.selectedEntity; with no selection that value is null.
        /// </summary>
        private void lwMediaList_KeyDown(object sender, KeyEventArgs e)
        {
            parent.selectedEntity = (MediaEntityVM)lwMediaList.SelectedItem;

            switch (e.Key)
            {
                case Key.F2:
                    if (lwMediaList.SelectedItems.Count > 0)
                    {
                        e.Handled = true;
                        // Null event arguments are passed because the called handlers never read
                        // them.
                        menuListViewEdit_Click(sender, null);
                    }
                    break;
                case Key.F5:
                    // F5 plays only when exactly one item is selected, matching the Play menu
                    // item's enabled rule.
                    if (lwMediaList.SelectedItems.Count == 1)
                    {
                        e.Handled = true;
                        menuListViewPlay_Click(sender, null);
                    }
                    break;
                case Key.Delete:
                    if (lwMediaList.SelectedItems.Count > 0)
                    {
                        // Marking the key handled keeps the list from processing it further.
                        e.Handled = true;
                        menuListViewDelete_Click(sender, null);
                    }
                    break;
            }
        }

        /// <summary>
        /// Writes each column's current width and position under the same header-based keys that
        /// InitControl reads back, so the next InitControl restores this layout.
        /// </summary>
        public void SaveSettings()
        {
            GridViewColumnCollection gridViewColumnCollection = (lwMediaList.View as GridView).Columns;

            // Save column width and index
            foreach (GridViewColumn column in gridViewColumnCollection)
            {
                // Save final settings
                App.config.SaveSetting(string.Format("MediaList.{0}", column.Header.ToString()), "Width", column.ActualWidth.ToString());
                // The index saved is the column's current on-screen position, after any reordering
                // the user has done.
                App.config.SaveSetting(string.Format("MediaList.{0}", column.Header.ToString()), "Index", gridViewColumnCollection.IndexOf(column).ToString());
            }
        }

        #endregion

        #region Drag&Drop

        /// <summary>
        /// Starts a move drag once the pointer, with the left button held, has moved past the
        /// system drag threshold from the point recorded on mouse down.
        /// </summary>
        private void lwMediaList_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // Nodes with a negative entity key never start a drag, and leaving the event unhandled
            // lets the list process the move normally.
            if (parent.selectedNodeData != null && parent.selectedNodeData.EntityKey < 0)
            {
                e.Handled = false;
                return;
            }
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // The IsDragging check keeps mouse moves that arrive during a running drag from
                // starting another one.
                if (!parent.IsDragging)
                {
                    Point position = e.GetPosition(null);

                    if (Math.Abs(position.X - parent.startPoint.X) > SystemParameters.MinimumHorizontalDragDistance ||
                        Math.Abs(position.Y - parent.startPoint.Y) > SystemParameters.MinimumVerticalDragDistance)
                    {
                        parent.IsDragging = true;
                        // Records the source node so the drop target can tell where the entities
                        // came from.
                        parent.dragStartNodeKey = parent.selectedNodeData.EntityKey;

                        // The entities travel under the MOVEMEDIAS format, so only targets that
                        // look for that format accept them.
                        DataObject data = new DataObject("MOVEMEDIAS", dragEntities);
                        // DoDragDrop blocks until the drop ends, so IsDragging is reset only after
                        // the whole drag is over.
                        DragDrop.DoDragDrop(parent.mediaList.lwMediaList, data, DragDropEffects.Move);

                        parent.IsDragging = false;
                    }
                }
            }
        }

        /// <summary>
        /// Records the press point on the parent; the move handler measures the drag distance from
        /// it.
        /// </summary>
        private void lwMediaList_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            parent.startPoint = e.GetPosition(null);
            // The selection is captured on mouse down, before the drag starts, so the drag carries
            // the entities that were selected when the button was pressed. A press on an item not
            // selected yet carries that item, which the list selects only after this event.
            var pressedItem = ItemsControl.ContainerFromElement(parent.mediaList.lwMediaList, e.OriginalSource as DependencyObject) as ListViewItem;
            // ContainerFromElement walks up from the pressed element to its row; a press outside
            // any row yields null and falls through to the current selection.
            if (pressedItem != null && !pressedItem.IsSelected)
            {
                dragEntities = new MediaEntityVM[] { (MediaEntityVM)pressedItem.Content };
                return;
            }
            dragEntities = new MediaEntityVM[parent.mediaList.lwMediaList.SelectedItems.Count];
            parent.mediaList.lwMediaList.SelectedItems.CopyTo(dragEntities, 0);
        }

        #endregion

        #region Navigation

        /// <summary>
        /// Empties the list and the pager. Only the filter box text is cleared here; the node's
        /// stored Filter keeps its value.
        /// </summary>
        public void ClearList()
        {
            parent.mediaListVM.Clear();
            txtFilter.Text = string.Empty;
            cbPageSelector.Items.Clear();
            cbPageSelector.IsEnabled = false;
            btnPrev.IsEnabled = false;
            btnNext.IsEnabled = false;
        }

        /// <summary>
        /// Refreshes the pager from the selected node. With firstNavigation the page size box, the
        /// filter box and the page list are rebuilt as well; without it only the page selection and
        /// button states change.
        /// </summary>
        public void UpdateControls(bool firstNavigation = false)
        {
            IsLoading = true;

            if (firstNavigation)
            {
                cbPageCount.Text = parent.selectedNodeData.DisplayCount.ToString();
                txtFilter.Text = parent.selectedNodeData.Filter;

                // Refill combobox
                cbPageSelector.Items.Clear();
                // Pages are the total divided by the page size, rounded up; for example, 45
                // entities at 20 per page give 2 + 1 = 3 pages, and 0 entities give none.
                int totalPages = (int)(parent.selectedNodeData.TotalCount / parent.selectedNodeData.DisplayCount) + (parent.selectedNodeData.TotalCount % parent.selectedNodeData.DisplayCount > 0 ? 1 : 0);
                for (int i = 1; i <= totalPages; i++)
                {
                    long posStart = ((i - 1) * parent.selectedNodeData.DisplayCount + 1);
                    long posEnd = posStart + parent.selectedNodeData.DisplayCount - 1;
                    if (posEnd > parent.selectedNodeData.TotalCount) posEnd = parent.selectedNodeData.TotalCount;
                    // With 45 entities at 20 per page, the last entry reads "Page 3 / 3 [41 - 45 /
                    // 45]", because posEnd is capped at the total.
                    cbPageSelector.Items.Add(string.Format("Page {0} / {1} [{2} - {3} / {4}]", i, totalPages, posStart, posEnd, parent.selectedNodeData.TotalCount));
                }
            }

            cbPageSelector.IsEnabled = cbPageSelector.Items.Count > 0;
            if (cbPageSelector.IsEnabled)
            {
                // The page index is the current offset divided by the page size; for example,
                // offset 40 at 20 per page selects index 2.
                cbPageSelector.SelectedIndex = (int)(parent.selectedNodeData.CurrentPos / parent.selectedNodeData.DisplayCount);
            }

            btnPrev.IsEnabled = (parent.selectedNodeData.CurrentPos > 0);
            // Next stays enabled only while another page starts inside the total; at offset 40
            // with 20 per page and 45 entities, 60 < 45 is false.
            btnNext.IsEnabled = (parent.selectedNodeData.CurrentPos + parent.selectedNodeData.DisplayCount < parent.selectedNodeData.TotalCount);

            // Filtering stays possible when a non-empty filter produced no pages, so that the
            // filter can still be changed or cleared.
            btnFilter.IsEnabled = cbPageSelector.Items.Count > 0 || !parent.selectedNodeData.Filter.IsEmpty();

            btnPageCount.IsEnabled = cbPageSelector.Items.Count > 0;

            IsLoading = false;
        }

        /// <summary>
        /// Steps back one page and clamps at 0; for example, offset 15 at 20 per page becomes -5
        /// and then 0.
        /// </summary>
        private void btnPrev_Click(object sender, RoutedEventArgs e)
        {
            if (parent.selectedNodeData != null)
            {
                if (parent.selectedNodeData.CurrentPos > 0)
                {
                    parent.selectedNodeData.CurrentPos -= parent.selectedNodeData.DisplayCount;
                    if (parent.selectedNodeData.CurrentPos < 0) parent.selectedNodeData.CurrentPos = 0;
                    parent.mediaListVM.BuildCollection(parent.selectedNodeData, parent.selectedNodeData.LastQuery);
                }
                UpdateControls();
            }
        }

        /// <summary>
        /// Steps forward one page only while that page starts inside the total; the pager controls
        /// are refreshed either way.
        /// </summary>
        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            if (parent.selectedNodeData != null)
            {
                if (parent.selectedNodeData.CurrentPos + parent.selectedNodeData.DisplayCount < parent.selectedNodeData.TotalCount)
                {
                    parent.selectedNodeData.CurrentPos += parent.selectedNodeData.DisplayCount;
                    parent.mediaListVM.BuildCollection(parent.selectedNodeData, parent.selectedNodeData.LastQuery);
                }
                UpdateControls();
            }
        }

        private void cbPageSelector_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!IsLoading)
            {
                if (cbPageSelector.SelectedIndex > -1)
                {
                    // The chosen index times the page size gives the new offset; index 2 at 20 per
                    // page starts at 40.
                    parent.selectedNodeData.CurrentPos = cbPageSelector.SelectedIndex * parent.selectedNodeData.DisplayCount;
                    parent.mediaListVM.BuildCollection(parent.selectedNodeData, parent.selectedNodeData.LastQuery);
                    UpdateControls();
                }
            }
        }

        /// <summary>
        /// Resets EntitiesLoaded before the rebuild and applies the trimmed filter text; the page
        /// list is then rebuilt because the filtered total can change.
        /// </summary>
        private void btnFilter_Click(object sender, RoutedEventArgs e)
        {
            if (parent.selectedNodeData != null)
            {
                parent.selectedNodeData.EntitiesLoaded = false;
                parent.selectedNodeData.Filter = txtFilter.Text.Trim();

                parent.mediaListVM.BuildCollection(parent.selectedNodeData, parent.selectedNodeData.LastQuery);
                UpdateControls(true);
            }
        }

        private void btnPageCount_Click(object sender, RoutedEventArgs e)
        {
            if (parent.selectedNodeData != null)
            {
                // Any value below 1, zero included, falls back to 20 entries per page.
                int newPageCount = Converter.To<int>(cbPageCount.Text);
                if (newPageCount < 1) newPageCount = 20;

                if (newPageCount != parent.selectedNodeData.DisplayCount)
                {
                    // Stored under the same configuration path that InitControl reads at startup,
                    // and only when the size actually changes.
                    App.config.SetConfig("/Configuration/LibraryEditor/PageCount", newPageCount.ToString(), true);

                    parent.selectedNodeData.EntitiesLoaded = false;
                    parent.selectedNodeData.DisplayCount = newPageCount;
                    parent.mediaListVM.BuildCollection(parent.selectedNodeData, parent.selectedNodeData.LastQuery);
                    UpdateControls(true);
                }
            }
        }

        #endregion

        /// <summary>
        /// Opens the artist image dialog for the list's first selected item and reloads the node's
        /// media unless the dialog returns false.
        /// </summary>
        private void menuListViewArtistImage_Click(object sender, RoutedEventArgs e)
        {
            if (lwMediaList.SelectedItems.Count > 0)
            {
                try
                {
                    parent.ShowOverlayAsync();

                    DialogArtistImage f = new DialogArtistImage((MediaEntityVM)lwMediaList.SelectedItem);
                    f.Owner = parent;
                    bool? result = f.ShowDialog();
                    if (result != false)
                    {
                        parent.libraryTree.LoadTreeNodeMedias(true);
                    }
                }
                finally
                {
                    parent.HideOverlayAsync();
                }
            }
        }
   }
}
