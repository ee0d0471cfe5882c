using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using MahApps.Metro.Controls.Dialogs;

namespace KaraokeShell
{
    /// <summary>
    /// Interaction logic for ucLibraryTree.xaml
    /// </summary>
    public partial class ucLibraryTree : UserControl
    {
        public LibraryTreeVM libraryTreeVM
        {
            get { return parent.libraryTreeVM; }
        }

        public LibraryTree parent;

        /// <summary>
        /// The node the left button went down on; a drag moves it when it is a folder.
        /// </summary>
        private TreeViewItem dragNode;

        #region Interface

        public ucLibraryTree()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Call after the parent's media list is initialised: choosing the library here builds the
        /// tree and shows the library root's media at once.
        /// </summary>
        public void InitControl(LibraryTree _parent)
        {
            parent = _parent;

            BindingOperations.SetBinding(tvLibrary, TreeView.FontFamilyProperty, new Binding()
            {
                Source = libraryTreeVM,
                Path = new PropertyPath("TreeFontFamily"),
            });
            BindingOperations.SetBinding(tvLibrary, TreeView.FontSizeProperty, new Binding()
            {
                Source = libraryTreeVM,
                Path = new PropertyPath("TreeTextSize"),
            });

            cbLibraries.ItemsSource = App.libraries;
            // The library chosen at start (the last used one) or by the wizard is shown; with none,
            // the first library is taken.
            cbLibraries.SelectedItem = App.selectedLibrary;
            if (cbLibraries.SelectedIndex < 0 && cbLibraries.Items.Count > 0)
            {
                cbLibraries.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Shows the selected node's media. A node keeps its page, page size and filter between
        /// selections; reload counts its media again from the first page, after they have changed.
        /// </summary>
        public void LoadTreeNodeMedias(bool reload)
        {
            if (reload)
            {
                parent.selectedNodeData.EntitiesLoaded = false;
            }
            parent.mediaListVM.BuildCollection(parent.selectedNodeData, parent.selectedNodeData.LastQuery);
            parent.mediaList.UpdateControls(true);
        }

        #endregion

        #region Tree

        /// <summary>
        /// Makes the library the current one and builds its tree: the library root with its folders,
        /// then the Full library, Top played, Recently played, Newly added and Favourites nodes.
        /// </summary>
        public void LoadLibrary(LibraryVM library)
        {
            try
            {
                App.selectedLibrary = library;
                App.mediaLibrary = library.mediaLibrary;
                parent.selectedLibraryKey = library.LibraryKey;
                libraryTreeVM.SelectedLibrary = library.LibraryKey;

                parent.selectedTreeNode = null;
                parent.selectedNodeData = null;
                parent.mediaList.ClearList();
                tvLibrary.Items.Clear();

                // A library whose database file is missing has no mediaLibrary, so it gets no nodes.
                if (App.mediaLibrary == null) return;

                App.mediaLibrary.LoadFolderEntitiesOnly(0);
                TreeViewItem rootNode = CreateTreeNode(library.Name, Graphics.LoadBitmap(library.ImagePath), App.mediaLibrary.GetEntityCount().ToString(), NewNodeData(EntityType.Library, 0));
                tvLibrary.Items.Add(rootNode);
                LoadSubFolders(rootNode);
                rootNode.IsExpanded = true;

                App.mediaLibrary.LoadFolderAllEntities(0);
                tvLibrary.Items.Add(CreateTreeNode(App.GetResource("LIBRARYTREE_FULLLIBRARY"), PackImage("folder.png"), "", NewNodeData(EntityType.FullLibrary, EntityType.FullLibrary)));
                App.mediaLibrary.LoadTopPlayed();
                tvLibrary.Items.Add(CreateTreeNode(App.GetResource("LIBRARYTREE_TOPPLAYED"), PackImage("media.png"), "", NewNodeData(EntityType.TopPlayed, EntityType.TopPlayed)));
                App.mediaLibrary.LoadRecentlyPlayed();
                tvLibrary.Items.Add(CreateTreeNode(App.GetResource("LIBRARYTREE_RECENTPLAYED"), PackImage("media.png"), "", NewNodeData(EntityType.RecentlyPlayed, EntityType.RecentlyPlayed)));
                App.mediaLibrary.LoadNewlyAdded();
                tvLibrary.Items.Add(CreateTreeNode(App.GetResource("LIBRARYTREE_NEWADDED"), PackImage("media.png"), "", NewNodeData(EntityType.NewlyAdded, EntityType.NewlyAdded)));
                App.mediaLibrary.LoadFavorities();
                tvLibrary.Items.Add(CreateTreeNode(App.GetResource("LIBRARYTREE_FAVORITIES"), PackImage("favorite.png"), "", NewNodeData(EntityType.Favorities, EntityType.Favorities)));

                // Raises tvLibrary_SelectedItemChanged, which shows the root's media.
                rootNode.IsSelected = true;
            }
            catch (Exception ex)
            {
                App.logWriter.LogException("Load library tree failed!", ex);
            }
        }

        /// <summary>
        /// Replaces the node's children by its sub-folders; each of them gets a placeholder child,
        /// so it shows an expander until it is expanded and read in turn.
        /// </summary>
        public void LoadSubFolders(TreeViewItem node)
        {
            try
            {
                NodeData nodeData = (NodeData)node.Tag;
                nodeData.FoldersLoaded = true;
                node.Items.Clear();

                // The rows are read to the end first, because the queries for each node below use
                // the same reader.
                App.mediaLibrary.LoadSubFoldersOnly(nodeData.EntityKey);
                List<MediaEntityVM> folders = ReadLastQuery();

                foreach (MediaEntityVM folder in folders)
                {
                    App.mediaLibrary.LoadFolderEntitiesOnly(folder.entityKey);
                    // A folder's HitCount holds the number of media under it (ProcessResetFolderCount).
                    TreeViewItem folderNode = CreateTreeNode(folder.mediaName, Graphics.LoadBitmap(folder.entityImagePath), folder.hitCount.ToString(), NewNodeData(EntityType.Folder, folder.entityKey));
                    folderNode.Items.Add(string.Empty);
                    node.Items.Add(folderNode);
                }
            }
            catch (Exception ex)
            {
                App.logWriter.LogException("Load sub folders failed!", ex);
            }
        }

        /// <summary>
        /// The query provider called just before leaves its query in lastQuery; the node keeps it
        /// as the query its media list is built from.
        /// </summary>
        private NodeData NewNodeData(int nodeType, long entityKey)
        {
            return new NodeData()
            {
                NodeType = nodeType,
                LibraryKey = App.selectedLibrary.LibraryKey,
                EntityKey = entityKey,
                LastQuery = App.mediaLibrary.lastQuery
            };
        }

        private TreeViewItem CreateTreeNode(string caption, ImageSource image, string count, NodeData nodeData)
        {
            ucTreeItem treeItem = new ucTreeItem();
            treeItem.imgFolderImage.Source = image;
            BindingOperations.SetBinding(treeItem.imgFolderImage, Image.WidthProperty, new Binding() { Source = libraryTreeVM, Path = new PropertyPath("TreeImageSize") });
            BindingOperations.SetBinding(treeItem.imgFolderImage, Image.HeightProperty, new Binding() { Source = libraryTreeVM, Path = new PropertyPath("TreeImageSize") });
            // A Label reads "_" as an access key marker, so it is doubled to be shown.
            treeItem.lblFolderName.Content = caption.Replace("_", "__");
            treeItem.lblFolderCount.Content = count;

            return new TreeViewItem() { Header = treeItem, Tag = nodeData };
        }

        private ImageSource PackImage(string imageName)
        {
            return new BitmapImage(new Uri("pack://application:,,,/Images/" + imageName));
        }

        /// <summary>
        /// Reads every row of the query the last query provider left in lastQuery.
        /// </summary>
        private List<MediaEntityVM> ReadLastQuery()
        {
            List<MediaEntityVM> entities = new List<MediaEntityVM>();
            if (App.mediaLibrary.SelectData(App.mediaLibrary.lastQuery))
            {
                while (App.mediaLibrary.sqReader.Read())
                {
                    MediaEntityVM entity = new MediaEntityVM();
                    entity.Read();
                    entities.Add(entity);
                }
            }
            return entities;
        }

        /// <summary>
        /// Adds a node for the query the last query provider left in lastQuery, in place of an
        /// earlier node of its kind, and selects it, which shows its media.
        /// </summary>
        private void ShowQueryNode(string caption, string count, int nodeType)
        {
            foreach (TreeViewItem node in tvLibrary.Items)
            {
                if (((NodeData)node.Tag).NodeType == nodeType)
                {
                    tvLibrary.Items.Remove(node);
                    break;
                }
            }
            TreeViewItem queryNode = CreateTreeNode(caption, PackImage("media.png"), count, NewNodeData(nodeType, nodeType));
            tvLibrary.Items.Add(queryNode);
            queryNode.IsSelected = true;
        }

        /// <summary>
        /// Reads the node's sub-folders again, selects it and counts its media again.
        /// </summary>
        private void ReloadNode(TreeViewItem node)
        {
            LoadSubFolders(node);
            node.IsExpanded = true;
            node.IsSelected = true;
            LoadTreeNodeMedias(true);
        }

        /// <summary>
        /// The tree node an element of it belongs to, or null outside the nodes.
        /// </summary>
        private TreeViewItem NodeFromSource(object source)
        {
            DependencyObject element = source as DependencyObject;
            while (element != null && !(element is TreeViewItem))
            {
                element = VisualTreeHelper.GetParent(element);
            }
            return element as TreeViewItem;
        }

        /// <summary>
        /// Runs the process in a wait dialog over the editor; the dialog returns once the process
        /// closes it or is cancelled.
        /// </summary>
        private void RunProcess(string title, BaseProcess process)
        {
            try
            {
                parent.ShowOverlayAsync();
                DialogWait dialog = new DialogWait(title, App.GetResource("MESSAGE_PROGRESS"));
                dialog.process = process;
                dialog.Owner = parent;
                dialog.ShowDialog();
                process.SaveProcessLog();
            }
            finally
            {
                parent.HideOverlayAsync();
            }
        }

        /// <summary>
        /// Shows a modal dialog over the editor; true unless it was closed with DialogResult false.
        /// </summary>
        private bool ShowModal(Window dialog)
        {
            try
            {
                parent.ShowOverlayAsync();
                dialog.Owner = parent;
                return dialog.ShowDialog() != false;
            }
            finally
            {
                parent.HideOverlayAsync();
            }
        }

        /// <summary>
        /// A moved or copied folder changes two branches of the tree, so the tree is built again.
        /// </summary>
        private void MoveFolder(long folderKey, long targetKey)
        {
            DialogMoveFolder dialog = new DialogMoveFolder();
            dialog.InitDialog(folderKey, targetKey);
            if (ShowModal(dialog))
            {
                LoadLibrary(App.selectedLibrary);
            }
        }

        private void MoveMedias(MediaEntityVM[] medias, long targetKey)
        {
            DialogMoveFolder dialog = new DialogMoveFolder();
            dialog.InitDialog(medias, targetKey);
            if (ShowModal(dialog))
            {
                LoadTreeNodeMedias(true);
            }
        }

        #endregion

        #region Events

        private void cbLibraries_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Nothing is selected while the library list is being changed.
            LibraryVM library = cbLibraries.SelectedItem as LibraryVM;
            if (library != null)
            {
                LoadLibrary(library);
            }
        }

        private void tvLibrary_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Clearing the tree for another library leaves no node selected.
            TreeViewItem node = tvLibrary.SelectedItem as TreeViewItem;
            if (node == null) return;

            parent.selectedTreeNode = node;
            parent.selectedNodeData = (NodeData)node.Tag;
            LoadTreeNodeMedias(false);
        }

        private void tvLibrary_Expanded(object sender, RoutedEventArgs e)
        {
            TreeViewItem node = (TreeViewItem)e.OriginalSource;
            if (!((NodeData)node.Tag).FoldersLoaded)
            {
                LoadSubFolders(node);
            }
        }

        private void tvLibrary_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The menu acts on the selected node, so the node under the mouse is selected first.
            TreeViewItem node = NodeFromSource(e.OriginalSource);
            if (node != null)
            {
                node.IsSelected = true;
            }
        }

        /// <summary>
        /// Library items need a chosen library, and those that read it an open database; folder
        /// items need the library root or a folder, and those that read the folder's own row a
        /// folder. Virtual nodes take no folder item.
        /// </summary>
        private void tvLibrary_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            bool isLibrary = cbLibraries.SelectedItem != null;
            bool isLibraryOpen = isLibrary && App.mediaLibrary != null;
            bool isFolder = isLibraryOpen && parent.selectedNodeData != null && parent.selectedNodeData.NodeType == EntityType.Folder;
            bool isRootOrFolder = isFolder || (isLibraryOpen && parent.selectedNodeData != null && parent.selectedNodeData.NodeType == EntityType.Library);

            menuLibrarySearch.IsEnabled = isLibraryOpen;
            menuLibraryEdit.IsEnabled = isLibrary;
            menuLibraryRemove.IsEnabled = isLibrary;
            menuLibraryBackup.IsEnabled = isLibraryOpen;
            menuLibraryCheckMissingFiles.IsEnabled = isLibraryOpen;
            menuLibraryCollectFiles.IsEnabled = isLibraryOpen;
            menuLibraryStatistics.IsEnabled = isLibraryOpen;
            menuLibraryExcludedMedias.IsEnabled = isLibraryOpen;
            menuLibraryOrphanedEntities.IsEnabled = isLibraryOpen;

            menuFolderImport.IsEnabled = isRootOrFolder;
            menuFolderAdd.IsEnabled = isRootOrFolder;
            menuFolderEdit.IsEnabled = isFolder;
            menuFolderAddMedia.IsEnabled = isRootOrFolder;
            menuFolderDelete.IsEnabled = isFolder;
            menuFolderCopy.IsEnabled = isFolder;
            menuFolderPaste.IsEnabled = isRootOrFolder && parent.IsPastePossible(true);
            menuFolderRename.IsEnabled = isRootOrFolder;
            menuFolderScrap.IsEnabled = isFolder;
            menuFolderLyrics.IsEnabled = isFolder;
            menuFolderNameSplit.IsEnabled = isRootOrFolder;
            menuFolderNameMerge.IsEnabled = isRootOrFolder;
            menuFolderResetCounts.IsEnabled = isRootOrFolder;
            menuFolderTransliterate.IsEnabled = isRootOrFolder;
            menuFolderUpdatePath.IsEnabled = isRootOrFolder;
        }

        #endregion

        #region Menu: Library

        private void menuLibrarySearch_Click(object sender, RoutedEventArgs e)
        {
            // The dialog's controls are bound to the editor's search settings, so they open as
            // they were last left. Only OK leaves a search condition.
            DialogSearch dialog = new DialogSearch();
            dialog.DataContext = parent.searchViewModel;
            ShowModal(dialog);
            if (dialog.DialogResult == true)
            {
                App.mediaLibrary.LibraryEditorSearch(dialog.searchQuery);
                ShowQueryNode(App.GetResource("LIBRARYTREE_SEARCHRESULT"), "", EntityType.SearchResult);
            }
        }

        private void menuLibraryAdd_Click(object sender, RoutedEventArgs e)
        {
            DialogLibrary dialog = new DialogLibrary(0);
            if (ShowModal(dialog))
            {
                // A library over the limit is not created, so it is not in the list.
                if (App.libraries.Contains(dialog.library))
                {
                    cbLibraries.SelectedItem = dialog.library;
                }
            }
        }

        private void menuLibraryAddExisting_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog fileDialog = new Microsoft.Win32.OpenFileDialog();
            fileDialog.Title = App.Trans("Select library file");
            fileDialog.Filter = "Library File (*.db)|*.db";
            fileDialog.CheckFileExists = true;
            if (fileDialog.ShowDialog(parent) != true || App.libraries.DoesLibraryExists(fileDialog.FileName)) return;

            // The library added last is the last one in the list.
            if (App.libraries.AddExistingLibrary(fileDialog.FileName))
            {
                cbLibraries.SelectedIndex = cbLibraries.Items.Count - 1;
            }
        }

        private void menuLibraryEdit_Click(object sender, RoutedEventArgs e)
        {
            if (ShowModal(new DialogLibrary(App.selectedLibrary.LibraryKey)))
            {
                LoadLibrary(App.selectedLibrary);
            }
        }

        private void menuLibraryRemove_Click(object sender, RoutedEventArgs e)
        {
            // The library only leaves the list; its files stay and can be added again.
            App.libraries.Delete((LibraryVM)cbLibraries.SelectedItem);
            if (cbLibraries.Items.Count > 0)
            {
                cbLibraries.SelectedIndex = 0;
            }
            else
            {
                parent.selectedTreeNode = null;
                parent.selectedNodeData = null;
                parent.mediaList.ClearList();
                tvLibrary.Items.Clear();
            }
        }

        private void menuLibraryBackup_Click(object sender, RoutedEventArgs e)
        {
            ProcessBackupLibrary process = new ProcessBackupLibrary();
            if (process.GetBackupFileName())
            {
                RunProcess(App.GetResource("MENU_LIBRARY_BACKUP"), process);
            }
        }

        private void menuLibraryCheckMissingFiles_Click(object sender, RoutedEventArgs e)
        {
            ProcessCheckMissingFiles process = new ProcessCheckMissingFiles();
            RunProcess(App.GetResource("MENU_LIBRARY_CHECK_MISSING_FILES"), process);
            App.mediaLibrary.LoadMissingFiles();
            ShowQueryNode(App.GetResource("LIBRARYTREE_MISSINGFILES"), process.nMissingFileCount.ToString(), EntityType.MissingFiles);
        }

        private void menuLibraryCollectFiles_Click(object sender, RoutedEventArgs e)
        {
            ProcessCollectLibraryFiles process = new ProcessCollectLibraryFiles();
            RunProcess(App.GetResource("MENU_LIBRARY_COLLECT_FILES"), process);
            App.logWriter.WriteLog(string.Format("Collected {0} files", process.nCollectedFileCount));
            LoadTreeNodeMedias(true);
        }

        private async void menuLibraryStatistics_Click(object sender, RoutedEventArgs e)
        {
            ProcessLibraryEntityTypeCount process = new ProcessLibraryEntityTypeCount();
            RunProcess(App.GetResource("MENU_LIBRARY_STATISTICS"), process);
            await parent.ShowMessageAsync(App.GetResource("MENU_LIBRARY_STATISTICS"),
                string.Join(Environment.NewLine, process.libStats.Select(stat => string.Format("{0} : {1}", stat.Key, stat.Value))));
        }

        private void menuLibraryExcludedMedias_Click(object sender, RoutedEventArgs e)
        {
            App.mediaLibrary.LoadExcludedMedias();
            ShowQueryNode(App.GetResource("LIBRARYTREE_EXCLUDEDMEDIAS"), "", EntityType.ExcludedMedias);
        }

        private void menuLibraryOrphanedEntities_Click(object sender, RoutedEventArgs e)
        {
            int count = App.mediaLibrary.BuildOrphanedEntities();
            App.mediaLibrary.LoadOrphanedEntities();
            ShowQueryNode(App.GetResource("LIBRARYTREE_ORPHANEDENTITIES"), count.ToString(), EntityType.OrphanedEntities);
        }

        #endregion

        #region Menu: Folder

        private void menuFolderImport_Click(object sender, RoutedEventArgs e)
        {
            DialogImport dialog = new DialogImport(parent.selectedNodeData.EntityKey);
            dialog.InitDialog();
            if (ShowModal(dialog))
            {
                ReloadNode(parent.selectedTreeNode);
            }
        }

        private void menuFolderAdd_Click(object sender, RoutedEventArgs e)
        {
            if (ShowModal(new DialogFolder(parent.selectedNodeData.EntityKey, 0)))
            {
                ReloadNode(parent.selectedTreeNode);
            }
        }

        /// <summary>
        /// A folder node always sits under the library root or another folder, whose key is its
        /// parent key.
        /// </summary>
        private void menuFolderEdit_Click(object sender, RoutedEventArgs e)
        {
            TreeViewItem parentNode = (TreeViewItem)parent.selectedTreeNode.Parent;
            if (ShowModal(new DialogFolder(((NodeData)parentNode.Tag).EntityKey, parent.selectedNodeData.EntityKey)))
            {
                ReloadNode(parentNode);
            }
        }

        private void menuFolderAddMedia_Click(object sender, RoutedEventArgs e)
        {
            if (ShowModal(new DialogMedia(null, parent.selectedNodeData.EntityKey)))
            {
                LoadTreeNodeMedias(true);
            }
        }

        private void menuFolderDelete_Click(object sender, RoutedEventArgs e)
        {
            TreeViewItem parentNode = (TreeViewItem)parent.selectedTreeNode.Parent;
            App.mediaLibrary.GetEntity(parent.selectedNodeData.EntityKey, true);
            DialogDelete dialog = new DialogDelete();
            dialog.InitDialog(parent.selectedNodeData.EntityKey, App.mediaLibrary.entity.Name);
            if (ShowModal(dialog))
            {
                ReloadNode(parentNode);
            }
        }

        private void menuFolderCopy_Click(object sender, RoutedEventArgs e)
        {
            parent.copiedElement = "FOLDER";
            parent.copiedNodeData = parent.selectedNodeData;
        }

        /// <summary>
        /// Pastes a copied folder, or the songs copied in the media list, into the selected node.
        /// As in the media list, a copy is pasted once.
        /// </summary>
        private void menuFolderPaste_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                parent.pasteNodeData = parent.selectedNodeData;
                if (parent.copiedElement == "ENTITY")
                {
                    MoveMedias(parent.copiedEntities, parent.pasteNodeData.EntityKey);
                }
                else
                {
                    MoveFolder(parent.copiedNodeData.EntityKey, parent.pasteNodeData.EntityKey);
                }
            }
            finally
            {
                parent.copiedNodeData = null;
                parent.pasteNodeData = null;
                parent.copiedElement = "";
            }
        }

        private void menuFolderRename_Click(object sender, RoutedEventArgs e)
        {
            if (ShowModal(new DialogRenamer(parent.selectedNodeData.EntityKey)))
            {
                LoadTreeNodeMedias(true);
            }
        }

        private void menuFolderScrap_Click(object sender, RoutedEventArgs e)
        {
            if (new DialogScraper(parent.selectedNodeData.EntityKey).ScrapWiki(parent))
            {
                LoadTreeNodeMedias(true);
            }
        }

        private void menuFolderLyrics_Click(object sender, RoutedEventArgs e)
        {
            if (ShowModal(new DialogLyricsBatch(parent.selectedNodeData.EntityKey)))
            {
                LoadTreeNodeMedias(true);
            }
        }

        /// <summary>
        /// Each song of the folder whose name parses into a song and an artist name by the format
        /// is renamed to the song name, the artist name going to its Description.
        /// </summary>
        private void menuFolderNameSplit_Click(object sender, RoutedEventArgs e)
        {
            string nameFormat = "{Artist} - {Song}";
            if (!DialogInput.Show(App.GetResource("MENU_LIBRARY_NAME_SPLIT"), App.GetResource("MESSAGE_NAME_FORMAT"), ref nameFormat)) return;

            ObservableCollection<NameSplitVM> splitList = new ObservableCollection<NameSplitVM>();
            App.mediaLibrary.LoadFolderEntitiesOnly(parent.selectedNodeData.EntityKey);
            foreach (MediaEntityVM media in ReadLastQuery())
            {
                bool isParsed = App.utils.ParseEntityName(nameFormat, media.mediaName);
                splitList.Add(new NameSplitVM()
                {
                    EntityKey = media.entityKey,
                    IsIncluded = true,
                    OriginalName = media.mediaName,
                    SongName = App.utils.songName,
                    ArtistName = App.utils.artistName,
                    IsAffected = isParsed && !App.utils.songName.IsEmpty() && !App.utils.artistName.IsEmpty()
                });
            }

            RunProcess(App.GetResource("MENU_LIBRARY_NAME_SPLIT"), new ProcessNameSplit() { splitList = splitList, totalMedias = splitList.Count(item => item.IsAffected) });
            LoadTreeNodeMedias(true);
        }

        /// <summary>
        /// Each song of the folder with an artist name is renamed to the format filled with its
        /// artist ({Artist}) and song name ({Song}).
        /// </summary>
        private void menuFolderNameMerge_Click(object sender, RoutedEventArgs e)
        {
            string nameFormat = "{Artist} - {Song}";
            if (!DialogInput.Show(App.GetResource("MENU_LIBRARY_NAME_MERGE"), App.GetResource("MESSAGE_NAME_FORMAT"), ref nameFormat)) return;

            ObservableCollection<NameMergeVM> mergeList = new ObservableCollection<NameMergeVM>();
            App.mediaLibrary.LoadFolderEntitiesOnly(parent.selectedNodeData.EntityKey);
            foreach (MediaEntityVM media in ReadLastQuery())
            {
                string newName = Regex.Replace(nameFormat, "{Artist}", m => media.artistName, RegexOptions.IgnoreCase);
                newName = Regex.Replace(newName, "{Song}", m => media.mediaName, RegexOptions.IgnoreCase);
                mergeList.Add(new NameMergeVM()
                {
                    EntityKey = media.entityKey,
                    ListIndex = mergeList.Count + 1,
                    IsIncluded = true,
                    OriginalName = media.mediaName,
                    OriginalArtist = media.artistName,
                    NewSongName = newName,
                    IsAffected = !media.artistName.IsEmpty() && newName != media.mediaName
                });
            }

            RunProcess(App.GetResource("MENU_LIBRARY_NAME_MERGE"), new ProcessNameMerge() { mergeList = mergeList, totalMedias = mergeList.Count(item => item.IsAffected) });
            LoadTreeNodeMedias(true);
        }

        private void menuFolderResetCounts_Click(object sender, RoutedEventArgs e)
        {
            parent.ResetFolderCount(parent.selectedNodeData.EntityKey);
            ReloadNode(parent.selectedTreeNode);
        }

        private void menuFolderTransliterate_Click(object sender, RoutedEventArgs e)
        {
            parent.TransliterateNames(parent.selectedNodeData.EntityKey);
            LoadTreeNodeMedias(true);
        }

        private void menuFolderUpdatePath_Click(object sender, RoutedEventArgs e)
        {
            parent.UpdateLibraryPath(parent.selectedNodeData.EntityKey);
            LoadTreeNodeMedias(true);
        }

        #endregion

        #region Drag&Drop

        private void tvLibrary_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            parent.startPoint = e.GetPosition(null);
            dragNode = NodeFromSource(e.OriginalSource);
        }

        private void tvLibrary_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // Only a folder is dragged, once the pointer has left the system drag distance.
            if (e.LeftButton != MouseButtonState.Pressed || parent.IsDragging || dragNode == null || ((NodeData)dragNode.Tag).NodeType != EntityType.Folder) return;

            Point position = e.GetPosition(null);
            if (Math.Abs(position.X - parent.startPoint.X) > SystemParameters.MinimumHorizontalDragDistance ||
                Math.Abs(position.Y - parent.startPoint.Y) > SystemParameters.MinimumVerticalDragDistance)
            {
                parent.IsDragging = true;
                parent.dragStartNodeKey = ((NodeData)dragNode.Tag).EntityKey;
                DragDrop.DoDragDrop(tvLibrary, new DataObject("MOVEFOLDER", parent.dragStartNodeKey), DragDropEffects.Move);
                parent.IsDragging = false;
                dragNode = null;
            }
        }

        private void tvLibrary_MouseLeave(object sender, MouseEventArgs e)
        {
            // A drag starts inside the tree, so a press made before the mouse left it starts none.
            dragNode = null;
        }

        /// <summary>
        /// Only the library root and folders take a drop.
        /// </summary>
        private NodeData DropTarget(object source)
        {
            TreeViewItem node = NodeFromSource(source);
            NodeData nodeData = node == null ? null : (NodeData)node.Tag;
            return nodeData != null && (nodeData.NodeType == EntityType.Library || nodeData.NodeType == EntityType.Folder) ? nodeData : null;
        }

        private void tvLibrary_DragOver(object sender, DragEventArgs e)
        {
            if (DropTarget(e.OriginalSource) == null)
            {
                e.Effects = DragDropEffects.None;
            }
            e.Handled = true;
        }

        /// <summary>
        /// Songs come from the media list (MOVEMEDIAS, the selection when the drag began), a folder
        /// from this tree (MOVEFOLDER, its key).
        /// </summary>
        private void tvLibrary_Drop(object sender, DragEventArgs e)
        {
            NodeData target = DropTarget(e.OriginalSource);
            if (target == null) return;

            if (e.Data.GetDataPresent("MOVEMEDIAS"))
            {
                MediaEntityVM[] medias = (MediaEntityVM[])e.Data.GetData("MOVEMEDIAS");
                if (medias.Length > 0)
                {
                    MoveMedias(medias, target.EntityKey);
                }
            }
            else if (e.Data.GetDataPresent("MOVEFOLDER"))
            {
                long folderKey = (long)e.Data.GetData("MOVEFOLDER");
                if (folderKey != target.EntityKey)
                {
                    MoveFolder(folderKey, target.EntityKey);
                }
            }
        }

        #endregion
    }
}
