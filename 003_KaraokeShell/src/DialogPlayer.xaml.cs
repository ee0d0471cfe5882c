/*
 * Lets the user edit, add, test and delete media player configurations, all through one shared
 * PlayerVM. Choosing an entry in the player combo box either copies a stored player from
 * App.mediaPlayers into that object or clears it for a new entry. OK and Test both run
 * CheckValidity first and show errorMsg if it fails. OK then writes the object back with Update
 * and reloads App.mediaPlayers. Test runs the unsaved settings against a random library entry.
 * Pressing Delete on a highlighted drop-down item removes that stored player and rebuilds the
 * list.
 */
using System;
using System.Data;
using System.Data.SQLite;
using MahApps.Metro.Controls.Dialogs;
using MahApps.Metro.Controls;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Reflection;


namespace KaraokeShell
{
    /// <summary>
    /// Player configuration setup window
    /// - Uses the player view object that corresponds with the single figuration parameter
    /// - List players will change the binded player view object value
    /// - Add new entry will create new player view object value
    /// </summary>
    public partial class DialogPlayer : MetroWindow
    {
        /// <summary>
        /// Working copy that the whole dialog edits. Selecting an entry overwrites it with CopyTo
        /// or resets it with Empty, and OK saves whatever it holds at that point.
        /// </summary>
        public PlayerVM player { get; set; }
        /// <summary>
        /// Set false when the selection matches a stored PlayerKey, and true when it matches none,
        /// such as the trailing new-entry item.
        /// </summary>
        private bool bAddingNew = true;
        private string playerName = "";
        /// <summary>
        /// Starting folder for the executable picker; when it is empty the picker falls back to
        /// App.config.envPath.
        /// </summary>
        string lastOpenFolder = string.Empty;
        /// <summary>
        /// Written by CheckValidity just before it returns false, then shown by the OK and Test
        /// handlers.
        /// </summary>
        string errorMsg = string.Empty;

        public DialogPlayer()
        {
            // Created in the constructor so that LoadPlayers and the selection handler can call
            // Empty and CopyTo on it without null checks.
            player = new PlayerVM();
            InitializeComponent();
        }

        /// <summary>
        /// Rebuilds the combo box from App.mediaPlayers and clears the working player. Each item
        /// shows the player's Name and keeps its PlayerKey in Tag. Runs when the window loads and
        /// again after a delete.
        /// </summary>
        public void LoadPlayers()
        {
            cbPlayers.Items.Clear();
            player.Empty();

            // Load players from collection
            foreach (var p in App.mediaPlayers)
            {
                ComboBoxItem i = new ComboBoxItem();
                i.Content = p.Name;
                i.Tag = p.PlayerKey;
                cbPlayers.Items.Add(i);
            }

            // Add new entry
            ComboBoxItem item = new ComboBoxItem();
            item.Content = App.GetResource("DIALOG_PLAYERCONFIG_NEW");
            // Only the selection handler reads this Tag. It finds no stored player with that key,
            // so choosing this item puts the dialog in add-new mode.
            item.Tag = -1;
            cbPlayers.Items.Add(item);
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // WPF throws if DialogResult is set on a window not shown with ShowDialog, so it is
            // set only while the thread is modal.
            if (ComponentDispatcher.IsThreadModal)
            {
                this.DialogResult = false;
            }

            this.Close();
        }

        private void ComboBox_SelectionChanged_1(object sender, SelectionChangedEventArgs e)
        {
            // SelectedIndex is -1 after Items.Clear in LoadPlayers and while no item is chosen, so
            // there is no Tag to read.
            if (cbPlayers.SelectedIndex < 0)
            {
                e.Handled = true;
                return;
            }

            ComboBoxItem cbItem = (ComboBoxItem)cbPlayers.SelectedItem;

            // Tags are boxed ints, so the cast works on both player items and the -1 entry. Single
            // throws if two stored players share a key.
            if (App.mediaPlayers.Any(p => p.PlayerKey == (int)cbItem.Tag))
            {
                bAddingNew = false;
                App.mediaPlayers.Single(p => p.PlayerKey == (int)cbItem.Tag).CopyTo(player);
            }
            else
            {
                bAddingNew = true;
                player.Empty();
            }
        }


        private void Window_Loaded_1(object sender, RoutedEventArgs e)
        {
            LoadPlayers();
        }

        /// <summary>
        /// Checks run in order and the first failure sets errorMsg. Rules: the combo text must not
        /// be blank or the new-entry label, the path must not be blank and must resolve through
        /// GetAbsPath to an existing file, and a batch script is needed only when its box is
        /// ticked. The name check skips the player's own key. For example, while editing key 3
        /// named "VLC", keeping "VLC" passes, but if key 5 is already "VLC" it fails.
        /// </summary>
        bool CheckValidity()
        {
            if (String.IsNullOrWhiteSpace(cbPlayers.Text) || cbPlayers.Text == App.GetResource("DIALOG_PLAYERCONFIG_NEW"))
            {
                errorMsg = String.Format(App.GetResource("MESSAGE_MISSING_ENTRY"), App.GetResource("DIALOG_PLAYERCONFIG_PLAYERNAME"));
                return false;
            }

            if (String.IsNullOrWhiteSpace(txtPlayerPath.Text))
            {
                errorMsg = String.Format(App.GetResource("MESSAGE_MISSING_ENTRY"), App.GetResource("DIALOG_PLAYERCONFIG_PLAYERPATH"));
                return false;
            }

            if (!System.IO.File.Exists(App.config.GetAbsPath(txtPlayerPath.Text)))
            {
                errorMsg = String.Format(App.GetResource("MESSAGE_MISSING_ENTRY"), App.GetResource("MESSAGE_MISSING_FILE").FormatWith(txtPlayerPath.Text));
                return false;
            }

            if (cbUseBatch.IsChecked == true && string.IsNullOrWhiteSpace(txtBatch.Text))
            {
                errorMsg = String.Format(App.GetResource("MESSAGE_MISSING_ENTRY"), App.GetResource("DIALOG_PLAYERCONFIG_PREPROCESSSCRIPT"));
                return false;
            }

            if (App.mediaPlayers.Any(p => p.Name == cbPlayers.Text && p.PlayerKey != player.PlayerKey))
            {
                errorMsg = String.Format(App.GetResource("MESSAGE_DUPLICATE_ENTRY"), App.GetResource("DIALOG_PLAYERCONFIG_DUPLICATE").FormatWith(player.Name));
                return false;
            }
            return true;
        }

        private async void btnOk_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!CheckValidity())
                {
                    await DialogManager.ShowMessageAsync(this, App.GetResource("COMMON_ERROR"), errorMsg, MessageDialogStyle.Affirmative);
                    return;
                }

                var result = await DialogManager.ShowMessageAsync(this, App.GetResource("DIALOG_PLAYERCONFIG_CONFIRM"), App.GetResource("DIALOG_PLAYERCONFIG_ASK2SAVE").FormatWith(playerName), MessageDialogStyle.AffirmativeAndNegative);
                // Any result other than Negative is taken as consent to save.
                if (result != MessageDialogResult.Negative)
                {
                    // Add new - Save binded element data to library
                    player.Name = cbPlayers.Text;
                    player.Update();
                    // Reloads the shared collection so that stored players, and this dialog's
                    // list, see the change.
                    App.mediaPlayers.LoadPlayers();

                    this.Close();
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged and the window stays open with its edits kept.
                App.logWriter.WriteLog(String.Format("Write player error, Error : {0}", ex.Message));
            }
        }



        private void btnFileSelect_Click(object sender, RoutedEventArgs e)
        {
            if (lastOpenFolder.IsEmpty())
            {
                lastOpenFolder = App.config.envPath;
            }

            // Uses the WinForms picker, which must point to an existing file. The .exe filter
            // comes first, so it is the default.
            System.Windows.Forms.OpenFileDialog ofd = new System.Windows.Forms.OpenFileDialog();
            ofd.CheckFileExists = true;
            ofd.CheckPathExists = true;
            ofd.InitialDirectory = lastOpenFolder;
            ofd.DefaultExt = ".exe";
            ofd.Filter = "Executables (.exe)|*.exe|All Files (*.*)|*.*";

            if (ofd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                txtPlayerPath.Text = ofd.FileName;
            }
        }

        /// <summary>
        /// Tests the current, possibly unsaved, settings. It validates them, checks that the
        /// library has an entry for player.MediaTypes, and shows that entry's path. Only if the
        /// user accepts is the entry sent to MediaHandler.ExecHandler together with its per-entity
        /// player parameters.
        /// </summary>
        private async void btnTest_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!CheckValidity())
                {
                    await DialogManager.ShowMessageAsync(this, App.GetResource("COMMON_ERROR"), errorMsg, MessageDialogStyle.Affirmative);
                    return;
                }

                MediaHandler handler = new MediaHandler();
                handler.player = player;

                App.logWriter.WriteLog(String.Format("STARTING PROCESS - {0}", player.Name));

                // Check if there are any entries in the libarary
                if (!App.mediaLibrary.RandomEntity(player.MediaTypes))
                {
                    await DialogManager.ShowMessageAsync(this, App.GetResource("COMMON_ERROR"), String.Format("Could not find any library entry for file types - {0}!!!", player.MediaTypes), MessageDialogStyle.Affirmative);
                    return;
                }

                MediaEntityVM mediaEntity = new MediaEntityVM();
                mediaEntity.Read(null);
                // The confirmation message shows the library's Address field, resolved to a full
                // path through App.config.
                string selectedPath = App.config.GetLibraryFilePath(App.mediaLibrary.GetString("Address"));

                var result = await DialogManager.ShowMessageAsync(this, App.GetResource("COMMON_INFO"), String.Format("Selected file to test : {0}", selectedPath), MessageDialogStyle.AffirmativeAndNegative);

                if (result == MessageDialogResult.Affirmative)
                {
                    MediaPlayerParamsVM mediaPlayerParams = new MediaPlayerParamsVM();
                    // Parameters are read with the entity's key from App.mediaLibrary.
                    mediaPlayerParams.Read(mediaEntity.entityKey, App.mediaLibrary);
                    handler.ExecHandler(App.selectedLibrary, mediaEntity, mediaPlayerParams, true);
                }
            }
            catch (Exception ex)
            {
                App.logWriter.WriteLog(String.Format("Player test failed, Error : {0}", ex.Message));
            }
        }

        private void TextBox_TextChanged_1(object sender, TextChangedEventArgs e)
        {

        }


        private void btnBatchHelp_Click(object sender, RoutedEventArgs e)
        {
            // Opens a batch scripting reference page through MediaHandler.ShellExec.
            MediaHandler.ShellExec(@"http://en.wikibooks.org/wiki/Windows_Batch_Scripting");
        }

        private async void cbPlayers_KeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                // Acts only while the drop-down is open, so Delete while typing in the text part
                // does nothing here.
                if (e.Key == Key.Delete && cbPlayers.IsDropDownOpen)
                {
                    // HighlightedElement is read by reflection with both public and non-public
                    // flags. It is the item under the keyboard or mouse highlight, which can
                    // differ from the selected item.
                    PropertyInfo prop = cbPlayers.GetType().GetProperty("HighlightedElement", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    ComboBoxItem highlightedItem = (ComboBoxItem)prop.GetValue(cbPlayers, null);
                    string playerName = highlightedItem.Content.ToString();

                    // Check if well defined player
                    if (App.mediaPlayers.Any(p => p.PlayerKey == (int)highlightedItem.Tag))
                    {
                        var result = await DialogManager.ShowMessageAsync(this, App.GetResource("DIALOG_DELETE_CAPTION"), App.GetResource("DIALOG_PLAYERCONFIG_DELETEPLAYER").FormatWith(playerName), MessageDialogStyle.AffirmativeAndNegative);
                        if (result == MessageDialogResult.Affirmative)
                        {
                            App.mediaPlayers.Single(p => p.PlayerKey == (int)highlightedItem.Tag).Delete();
                            App.mediaPlayers.LoadPlayers();
                            // Rebuilds the combo box and clears the working player, so the deleted
                            // player's values are not left in the form.
                            LoadPlayers();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                App.WriteLog("Delete exception, Error : {0}".FormatWith(ex.Message));
            }
        }

        private void btnLogPathSelect_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog fbd = new System.Windows.Forms.FolderBrowserDialog();

            // On cancel the log path text is left unchanged.
            if (fbd.ShowDialog() != System.Windows.Forms.DialogResult.OK)
            {
                return;
            }

            txtPlayerLogPath.Text = fbd.SelectedPath;
        }
    }
}
