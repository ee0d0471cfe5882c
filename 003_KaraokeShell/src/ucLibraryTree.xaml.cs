using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;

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
            // The last used library is chosen again; an unknown key gives EmptyLibrary, which is not
            // in the list and selects nothing, so the first library is taken instead.
            cbLibraries.SelectedItem = App.libraries.GetLibrary(libraryTreeVM.SelectedLibrary);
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
                List<MediaEntityVM> folders = new List<MediaEntityVM>();
                App.mediaLibrary.LoadSubFoldersOnly(nodeData.EntityKey);
                if (App.mediaLibrary.SelectData(App.mediaLibrary.lastQuery))
                {
                    while (App.mediaLibrary.sqReader.Read())
                    {
                        MediaEntityVM folder = new MediaEntityVM();
                        folder.Read();
                        folders.Add(folder);
                    }
                }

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

        #endregion
    }
}
