/*
 * A borderless, topmost confirmation window that deletes either one library entity or a
 * multi-selection of list items. The caller first picks an InitDialog overload, which sets
 * entityKey and the title. buttonOk_Click reads the radio buttons and checks or creates the move
 * folder. It then hides the window, fills a ProcessEntityDelete with the mode, move path, library
 * path and keys, and runs it inside a modal DialogWait. Last, it calls GetEntityCount and closes.
 * DialogResult is false on cancel and true once deletion starts.
 */
using MahApps.Metro.Behaviours;
using System;
using System.Windows;
using System.Windows.Media;
using System.Collections;
using MahApps.Metro.Controls.Dialogs;
using MahApps.Metro;
using System.IO;
using MahApps.Metro.Controls;

namespace KaraokeShell
{
    /// <summary>
    /// Interaction logic for DialogDelete.xaml
    /// </summary>
    public partial class DialogDelete : MahApps.Metro.Controls.MetroWindow
    {
        /// <summary>
        /// Set only by the list overload of InitDialog. buttonOk_Click reads it only when entityKey
        /// is not positive.
        /// </summary>
        public IList selectedItems = null;
        public MediaEntityVM listViewItem;
        /// <summary>
        /// A positive value sends buttonOk_Click down the single-entity path. The list overload
        /// sets -1 first, and a one-item list then overwrites it with that item's key.
        /// </summary>
        public long entityKey = 0;

        public DialogDelete()
        {
            InitializeComponent();
            ShowInTaskbar = false;
            ShowActivated = true;
            Topmost = true;
            ResizeMode = System.Windows.ResizeMode.NoResize;
            WindowStyle = System.Windows.WindowStyle.None;
            WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
            ShowTitleBar = false;
            ShowCloseButton = false;
            WindowTransitionsEnabled = false;
            Background = (System.Windows.Media.Brush)ThemeManager.GetResourceFromAppStyle(this, "WhiteColorBrush");
            try
            {
                // TryFindResource returns null for a missing key, and the as-cast gives null for a
                // non-SolidColorBrush resource.
                GlowBrush = this.TryFindResource("AccentColorBrush") as SolidColorBrush;
            }
            catch (Exception)
            {
                // if it fail to get this GlowBrush, the dialog are using default GlowBrush.
            }

            // Size
            Width = System.Windows.SystemParameters.PrimaryScreenWidth;
            // The width is fixed, and the height grows with content but never below a quarter of
            // the screen. For example, a 1080-pixel-high screen gives a MinHeight of 270.
            MinHeight = System.Windows.SystemParameters.PrimaryScreenHeight / 4.0;
            SizeToContent = SizeToContent.Height;

            GlowWindowBehavior behavior = new GlowWindowBehavior();
            behavior.Attach(this);
        }

        /// <summary>
        /// Builds a title of the form "&lt;caption&gt; - &lt;name&gt;?".
        /// </summary>
        public void InitDialog(long entityKey, string entityName)
        {
            this.entityKey = entityKey;
            lblTitle.Content = string.Format("{0} - {1}?", App.GetResource("DIALOG_DELETE_CAPTION"), entityName);
        }

        /// <summary>
        /// Expects a non-null list of at least one MediaEntityVM. With exactly one item it goes
        /// through the single-entity overload, so the item's own name appears in the title.
        /// </summary>
        public void InitDialog(IList selectedItemsList)
        {
            entityKey = -1;
            selectedItems = selectedItemsList;

            if (selectedItems.Count == 1)
            {
                listViewItem = (MediaEntityVM)selectedItems[0];
                InitDialog(listViewItem.entityKey, listViewItem.mediaName);
            }
            else
            {
                lblTitle.Content = string.Format("{0} - {1}?", App.GetResource("DIALOG_DELETE_CAPTION"), App.GetResource("DIALOG_DELETE_SELECTEDMEDIAS"));
            }
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            this.Close();
        }

        private async void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            int deleteMode = 1;  // 1: delete library + media / 0: delete library only / 2: delete library + move media
            // When neither other radio button is checked, deleteMode keeps the default of 1.
            if (rbEntriesOnly.IsChecked == true)
            {
                deleteMode = 0;
            }
            else if (rbMoveFiles.IsChecked == true)
            {
                // Returning here leaves the dialog open, so the user can pick a folder.
                if (string.IsNullOrEmpty(tbMovePath.Text))
                {
                    await DialogManager.ShowMessageAsync(this, App.GetResource("COMMON_ERROR"), App.GetResource("DIALOG_DELETE_SELECTPATH"));
                    return;
                }

                try
                {
                    // Creates the folder and any missing parents, and does nothing if it already
                    // exists. Any failure, such as a bad path or denied access, is shown and the
                    // dialog stays open.
                    Directory.CreateDirectory(tbMovePath.Text);
                }
                catch (Exception ex)
                {
                    await DialogManager.ShowMessageAsync(this, App.GetResource("COMMON_ERROR"), ex.Message);
                    return;
                }

                deleteMode = 2;
            }

            DialogResult = true;
            // Hidden before the long delete, so only the wait dialog is visible.
            Visibility = Visibility.Hidden;

            App.logWriter.WriteLog("Starting Delete process!");

            DialogWait dWait = new DialogWait(App.GetResource("DIALOG_DELETE_STATUSTITLE"), App.GetResource("DIALOG_DELETE_DELETING"));
            ProcessEntityDelete processEntity = new ProcessEntityDelete();
            processEntity.deleteMode = deleteMode;
            processEntity.movePath = tbMovePath.Text;

            // If GetEntity fails, entityList stays empty, and the process still runs with no keys.
            if (entityKey > 0)
            {
                if (App.mediaLibrary.GetEntity(entityKey, false))
                {
                    processEntity.entityList.Add(entityKey);
                    processEntity.libInitPath = App.mediaLibrary.GetLibraryPath(entityKey, false);
                }                
            }
            else
            {
                listViewItem = (MediaEntityVM)selectedItems[0];
                // libInitPath comes from the first item's parent. A parentKey of 0 skips the
                // lookup. If the lookup fails, no keys are added.
                if (listViewItem.parentKey == 0 || App.mediaLibrary.GetEntity(listViewItem.parentKey, true))
                {
                    processEntity.libInitPath = App.mediaLibrary.GetLibraryPath(listViewItem.parentKey, true);

                    for (int i = 0; i < selectedItems.Count; i++)
                    {
                        listViewItem = (MediaEntityVM)selectedItems[i];
                        processEntity.entityList.Add(listViewItem.entityKey);
                    }
                }   
            }

            dWait.process = processEntity;
            // Owned by this window's owner, since this window is hidden.
            dWait.Owner = this.Owner;
            dWait.ShowDialog();

            // Runs after the modal wait dialog returns, so it sees the library after the delete.
            App.mediaLibrary.GetEntityCount();

            this.Close();
        }

        private void btnMovePath_Click(object sender, RoutedEventArgs e)
        {            
            System.Windows.Forms.FolderBrowserDialog objFolderdialog = new System.Windows.Forms.FolderBrowserDialog();
            objFolderdialog.ShowNewFolderButton = true;
            objFolderdialog.Description = App.GetResource("DIALOG_DELETE_SELECTPATH");
            // Cancelling the browser leaves tbMovePath unchanged.
            if (objFolderdialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                tbMovePath.Text = objFolderdialog.SelectedPath;                
            }

            e.Handled = true;
        }

        private void MetroWindow_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Marks every mouse-down on the window as handled, which stops it routing further.
            e.Handled = true;
        }

    }
}
