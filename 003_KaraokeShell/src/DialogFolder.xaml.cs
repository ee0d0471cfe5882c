/*
 * An add/edit window for a library folder entity. The constructor creates fresh MediaEntityVM and
 * WikiVM objects and hands the same instances to the wiki control. When entityKey is positive, it
 * loads existing data through PopulateData. buttonOk_Click validates, then saves the entity before
 * the wiki, because the wiki needs the key that the entity save returns. It then copies a changed
 * image into the library and, when required, reapplies player settings through
 * ProcessChangeFolderPlayer in a modal DialogWait.
 */
using System;
using System.IO;
using System.Windows;
using MahApps.Metro.Controls;
using MahApps.Metro.Behaviours;
using MahApps.Metro.Controls.Dialogs;

namespace KaraokeShell
{
    /// <summary>
    /// Interaction logic for DialogFolder.xaml
    /// </summary>
    public partial class DialogFolder : MahApps.Metro.Controls.MetroWindow
    {
        public MediaEntityVM mediaEntity { get; set; }
        public WikiVM mediaWiki { get; set; }
        public long parentKey = 0;
        public long entityKey = 0;
        public string folderName = "";
        public string folderType = "";
        public string logoImage = "";
        public string bgImage = "";
        /// <summary>
        /// Set to true only in buttonOk_Click, when cntImage reports a new image that has been
        /// copied into the library.
        /// </summary>
        public bool imageChanged = false;
        /// <summary>
        /// Filled by CheckValidity and shown by buttonOk_Click when validation fails.
        /// </summary>
        private string errorMsg = string.Empty;

        public DialogFolder(long parentKey, long entityKey)
        {
            mediaEntity = new MediaEntityVM();
            mediaEntity.parentKey = parentKey;
            mediaWiki = new WikiVM();

            InitializeComponent();

            this.parentKey = parentKey;
            this.entityKey = entityKey;
            // The wiki control binds to this window and also holds direct references to the same
            // view models, so its edits land in the objects this dialog saves.
            ucWiki1.DataContext = this;
            ucWiki1.mediaEntity = mediaEntity;
            ucWiki1.mediaWiki = mediaWiki;
            ucWiki1.parentWindow = this; 

            cntImage.SetImage(new Uri("pack://application:,,,/Images/folder.png"));
            imageChanged = false;

            Title = App.GetResource("DIALOG_FOLDER_CAPTIONADD");

            // A key of 0 means add mode, and the title keeps the add caption.
            if (entityKey > 0)
            {
                PopulateData();
            }

            // Runs after PopulateData, so the player control is initialised from the loaded
            // entity.
            cntPlayer.InitPlayer(mediaEntity);

            cbFolderType.DataContext = App.config;
            cbFolderTheme.DataContext = App.config;
        }

        public void PopulateData()
        {                                    
            Title = App.GetResource("DIALOG_FOLDER_CAPTIONEDIT");
            // If the entity cannot be loaded, the default image is shown, but the wiki is still
            // read for entityKey.
            if (App.mediaLibrary.GetEntity(entityKey, false))
            {
                mediaEntity.Read();
                Title = string.Format("{0} - {1}", App.GetResource("DIALOG_FOLDER_CAPTIONEDIT"), mediaEntity.mediaName);
                cntImage.SetImage(mediaEntity.entityImagePath);
            }
            else
            {
                cntImage.SetImage(new Uri("pack://application:,,,/Images/folder.png"));               
            }

            mediaWiki.Read(entityKey);
            // Clears the flags after loading, so only later user edits trigger saves.
            mediaEntity.isModified = false;
            mediaWiki.isModified = false;
        }

        /// <summary>
        /// Checks in order and stops at the first failure, leaving its message in errorMsg. The
        /// name must not be blank or contain any character from GetInvalidFileNameChars, such as
        /// '*' or '?'. The last check is left to the player control.
        /// </summary>
        private bool CheckValidity()
        {
            errorMsg = string.Empty;
            if (string.IsNullOrWhiteSpace(tbFolderName.Text))
            {
                errorMsg = string.Format(App.GetResource("MESSAGE_MISSING_ENTRY"), App.GetResource("DIALOG_FOLDER_FOLDERNAME"));
                return false;
            }

            char[] invalidPathChars = System.IO.Path.GetInvalidFileNameChars();
            if (tbFolderName.Text.IndexOfAny(invalidPathChars) > -1)
            {
                errorMsg = string.Format(App.GetResource("MESSAGE_NOTALLLOWED_CHARS"), App.GetResource("DIALOG_FOLDER_FOLDERNAME"));
                // Logs the full set of disallowed characters.
                App.logWriter.WriteLog(string.Format("Following characters not allowed in Folder Name [{0}]", new string(invalidPathChars)));
                return false;
            }
            
            if (string.IsNullOrWhiteSpace(cbFolderType.Text))
            {
                errorMsg = string.Format(App.GetResource("MESSAGE_MISSING_ENTRY"), App.GetResource("DIALOG_FOLDER_FOLDERNAME"));
                return false;
            }

            return cntPlayer.CheckValidity();
        }

        private async void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            if (!CheckValidity())
            {
                await DialogManager.ShowMessageAsync(this, App.GetResource("COMMON_ERROR"), errorMsg);
                return;
            }

            if (mediaEntity.isModified)
            {
                // Update returns the key; for a new folder this is the newly assigned one.
                entityKey = mediaEntity.Update();
            }

            if (mediaWiki.isModified)
            {
                // A new folder gets its key only in Update above.
                mediaWiki.EntityKey = mediaEntity.entityKey;
                mediaWiki.Update();
            } 
            
            if (cntImage.imageChanged)
            {
                imageChanged = true;
                // Uses mediaEntity.entityKey, so it must run after Update has given a new folder
                // its key.
                mediaEntity.entityImagePath = cntImage.CopyToLibrary("folder", App.mediaLibrary.Library, mediaEntity.entityKey, true);
                mediaEntity.UpdateImage();
            }

            // Reapplies the player when update-all is checked, or when either the player name or
            // its parameters differ from the entity's stored values.
            if ((bool)cbUpdateAll.IsChecked || (mediaEntity.selectedPlayer != cntPlayer.playerName || mediaEntity.playerParams != cntPlayer.playerParams))
            {
                DialogWait dWait = new DialogWait(App.GetResource("MESSAGE_UPDATING"), App.GetResource("MESSAGE_PROGRESS"));
                ProcessChangeFolderPlayer processPlayer = new ProcessChangeFolderPlayer();
                processPlayer.folderKey = entityKey;
                processPlayer.playerID = cntPlayer.playerID;
                processPlayer.playerParams = cntPlayer.playerParams;
                dWait.process = processPlayer;
                dWait.Owner = this;
                dWait.ShowDialog();
            }

            DialogResult = true;
            this.Close();
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            this.Close();
        }

        private void buttonSearch_Click(object sender, RoutedEventArgs e)
        {
            // Trims, percent-escapes and turns "%20" into "+". For example, "My Songs" becomes
            // "My+Songs". The result is passed to ShellExec.
            MediaHandler.ShellExec(string.Format("http://www.google.com/search?q={0}", Uri.EscapeDataString(tbFolderName.Text.Trim()).Replace("%20", "+")));
        }

        private void btnLibraryPath_Click(object sender, RoutedEventArgs e)
        {
            mediaEntity.PopulateLibraryPath();
        }

    }
}
