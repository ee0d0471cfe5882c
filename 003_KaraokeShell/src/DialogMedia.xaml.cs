/*
 * Shows the dialog that adds a media entry or edits an existing one, working on a copy of the
 * selected entity until OK saves it. An entity key above zero selects edit mode, which loads file
 * details, wiki, player background and image; otherwise the entry is prepared under the given
 * parent key. The modified flags are cleared once setup ends, so OK writes only the parts that
 * changed. OK first checks the input, optionally copies the chosen file into the library, and
 * saves the entity before its wiki, background and image, because new rows take the entity's key
 * from that save. The related-files list holds the files in the media's folder whose names begin
 * with its base name.
 */
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.ComponentModel;
using System.Collections.ObjectModel;
using forms=System.Windows.Forms;

namespace KaraokeShell
{
    /// <summary>
    /// One row of the related-files list; the DisplayName attributes carry the captions for its
    /// fields.
    /// </summary>
    public class RelatedFileInfo
    {
        [DisplayName("File Name")]
        public string fileName { get; set; }

        [DisplayName("File Size")]
        public long fileSize { get; set; }

        [DisplayName("File Created Date")]
        public DateTime fileDate { get; set; }

        [DisplayName("File Full Path")]
        public string fullPath { get; set; }
    }

    /// <summary>
    /// Interaction logic for DialogMedia.xaml
    /// </summary>
    public partial class DialogMedia : MetroWindow
    {
        public MediaEntityVM mediaEntity { get; set; }
        public WikiVM mediaWiki { get; set; }
        public ObservableCollection<RelatedFileInfo> relatedFileInfo { get; set; }
        /// <summary>
        /// Filled by CheckValidity when it fails and shown by the OK handler; the test button does
        /// not show it.
        /// </summary>
        private string errorMsg = string.Empty;
        /// <summary>
        /// mediaPath as stored when the dialog opened. txtFilePath is bound to mediaEntity.mediaPath,
        /// so the import test in btnOk_Click compares the typed path with this.
        /// </summary>
        private string storedMediaPath = string.Empty;

        public DialogMedia(MediaEntityVM selectedMedia, long parentKey = 0)
        {
            // The dialog edits this copy and never the caller's object, so cancelling leaves the
            // selected media untouched.
            mediaEntity = new MediaEntityVM();
            mediaWiki = new WikiVM();
            relatedFileInfo = new ObservableCollection<RelatedFileInfo>();

            if (selectedMedia != null)
            { selectedMedia.CopyTo(mediaEntity); }
            // Captured before InitializeComponent so it holds the path as stored, before any
            // binding or user input changes it.
            storedMediaPath = mediaEntity.mediaPath;

            InitializeComponent();

            cntPlayer.InitPlayer(mediaEntity);

            // A key above zero means a stored entry; a new one gets its key only when OK saves it.
            if (mediaEntity.entityKey > 0)
            {
                cbImport2Lib.Visibility = Visibility.Hidden;
                Title = string.Format("{0} - {1}", App.GetResource("DIALOG_MEDIA_CAPTIONEDIT"), mediaEntity.mediaName);
                PopulateFileInfo(mediaEntity.mediaPath);
                mediaWiki.Read(mediaEntity.entityKey);
                ucPlayerBG.Init(mediaEntity.entityKey);
                cntImage.SetImage(mediaEntity.entityImagePath);
            }
            else
            {
                //--Adding new
                mediaEntity.parentKey = parentKey;
                mediaEntity.entityType = MediaLibrary.ENTITY_TYPE_MEDIA;
                Title = App.GetResource("DIALOG_MEDIA_CAPTIONADD");
                txtLibraryPath.Text = App.mediaLibrary.GetLibraryPath(mediaEntity.parentKey, true);
                cbImport2Lib.Visibility = Visibility.Visible;
                tabMediaStatus.Visibility = Visibility.Hidden;
                mediaEntity.PopulateLibraryPath();
                cntImage.SetImage(new Uri("pack://application:,,,/Images/media.png"));
                // Marking the default image as changed makes OK copy it into the library for the
                // new entry.
                cntImage.imageChanged = true;
            }

            // Clears whatever the setup above has set, so OK runs an Update only if the user
            // changes something afterwards.
            mediaEntity.isModified = false;
            mediaWiki.isModified = false;
            ucPlayerBG.playerParams.isModified = false;

            //Set the DataContext of the wiki control to the window itself
            ucWiki1.DataContext = this;
            // The wiki control shares these same objects, so its edits raise the flags that OK
            // checks.
            ucWiki1.mediaEntity = mediaEntity;
            ucWiki1.mediaWiki = mediaWiki;
            ucWiki1.parentWindow = this;
        }

        /// <summary>
        /// Resolves the stored path through the selected library, then lists every file in that
        /// folder matching the base name plus "*": for "song.mp4" the pattern "song*" picks up
        /// "song.mp4", "song.cdg" and "song_old.txt". Any failure is logged and leaves the later
        /// fields unfilled.
        /// </summary>
        private void PopulateFileInfo(string filePath)
        {
            try
            {
                var fileInfo = new FileInfo(App.selectedLibrary.GetLibraryFilePath(filePath));
                txtFileCreated.Text = fileInfo.CreationTime.ToString();
                txtFileModified.Text = fileInfo.LastWriteTime.ToString();
                txtFilesize.Text = Configuration.BytesToString(fileInfo.Length);

                //--Populate related information
                relatedFileInfo.Clear();
                string[] fileEntries = System.IO.Directory.GetFiles(fileInfo.DirectoryName, System.IO.Path.GetFileNameWithoutExtension(filePath) + "*");
                foreach (string fileName in fileEntries)
                {
                    fileInfo = new FileInfo(fileName);
                    var file = new RelatedFileInfo();
                    file.fileName = System.IO.Path.GetFileName(fileName);
                    file.fileSize = fileInfo.Length;
                    file.fileDate = fileInfo.CreationTime;
                    file.fullPath = fileName;
                    relatedFileInfo.Add(file);
                }

                // A missing image file throws here, after the related list is already filled, so
                // only the image size stays empty.
                fileInfo = new FileInfo(mediaEntity.entityImagePath);
                txtImageFilesize.Text = Configuration.BytesToString(fileInfo.Length);
            }
            catch (Exception ex)
            {
                App.logWriter.WriteLog(
                    $"Populate file info failed : {ex.Message}");
            }
        }

        private void brnResetCount_Click(object sender, RoutedEventArgs e)
        {
            // Only a stored entry has a hit count to reset.
            if (mediaEntity.entityKey > 0)
            { App.mediaLibrary.HitCount(mediaEntity.entityKey, true); }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void btnOpenFolder_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Checks the path exactly as typed; explorer's /select switch then opens the
                // folder with that file highlighted.
                if (!File.Exists(txtFilePath.Text))
                {
                    App.logWriter.DisplayLog(string.Format(App.GetResource("MESSAGE_MISSING_FILE"), txtFilePath.Text));
                    txtFilePath.Focus();
                    return;
                }

                System.Diagnostics.Process.Start("explorer.exe", string.Format("/select,\"{0}\"", txtFilePath.Text));
            }
            catch (Exception ex) { App.logWriter.WriteLog($"File location open error : {ex.Message}, File : {txtFilePath}"); }
        }

        private bool CheckValidity()
        {
            if (!cntPlayer.CheckValidity())
            { return false; }

            if (String.IsNullOrWhiteSpace(txtName.Text))
            {
                errorMsg = string.Format(App.GetResource("MESSAGE_MISSING_ENTRY"), App.GetResource("DIALOG_MEDIA_MEDIANAME"));
                return false;
            }

            if (String.IsNullOrWhiteSpace(txtFilePath.Text))
            {
                errorMsg = string.Format(App.GetResource("MESSAGE_MISSING_ENTRY"), App.GetResource("DIALOG_MEDIA_MEDIAPATH"));
                return false;
            }

            if (txtFilePath.Text.IndexOf("://") > 0)
            {
                mediaEntity.mediaType = "URL";
            }
            else
            {
                mediaEntity.mediaType = "File";
                if (!File.Exists(txtFilePath.Text))
                {
                    errorMsg = string.Format(App.GetResource("MESSAGE_MISSING_FILE"), txtFilePath.Text);
                    return false;
                }
            }

            return true;
        }

        private async void btnOk_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!CheckValidity())
                {
                    await DialogManager.ShowMessageAsync(this, App.GetResource("COMMON_ERROR"), errorMsg);
                    return;
                }

                // IsChecked is a nullable bool, so comparing with true treats an indeterminate box
                // as unchecked.
                if (cbImport2Lib.IsChecked == true)
                {
                    // Copies only local files whose path differs from the mediaPath stored when
                    // the dialog opened.
                    if ((txtFilePath.Text != storedMediaPath) && (mediaEntity.mediaType == "File"))
                    {
                        mediaEntity.CopyToLibrary(txtFilePath.Text);
                    }
                }

                // CheckValidity has filled cntPlayer's fields.
                mediaEntity.mediaPlayer = cntPlayer.playerName;
                mediaEntity.playerParams = cntPlayer.playerParams;

                if (mediaEntity.isModified)
                { mediaEntity.Update(); }

                // A new entity gets its key only in Update above, so the wiki and background rows
                // take it from there.
                if (mediaWiki.isModified)
                {
                    mediaWiki.EntityKey = mediaEntity.entityKey;
                    mediaWiki.Update();
                }

                if (ucPlayerBG.IsModified())
                {
                    ucPlayerBG.playerParams.EntityKey = mediaEntity.entityKey;
                    ucPlayerBG.Update();
                }

                // Runs after the entity's Update, so a new entry's image is copied using its fresh
                // key; UpdateImage then stores the new path.
                if (cntImage.imageChanged)
                {
                    mediaEntity.entityImagePath = cntImage.CopyToLibrary("entity", App.mediaLibrary.Library, mediaEntity.entityKey, true);
                    mediaEntity.UpdateImage();
                }

                // A true DialogResult tells the caller that data was saved.
                this.DialogResult = true;
                this.Close();
            }
            catch (Exception ex)
            { App.logWriter.DisplayLog($"Media write error, Error : {ex.Message}"); }
        }

        /// <summary>
        /// Runs the media with a separate handler and the dialog's unsaved values, so a player can
        /// be tried before saving. The default setting picks a player from the file path; otherwise
        /// the chosen player runs with the typed command line. Nothing starts when no handler is
        /// located.
        /// </summary>
        private void btnTest_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!CheckValidity())
                { return; }

                MediaHandler handler = new MediaHandler();
                if (cntPlayer.useDefault)
                {
                    handler.FindMediaHandler(txtFilePath.Text);
                }
                else
                {
                    handler.GetMediaHandler(cntPlayer.playerName);
                    handler.player.CommandLine = cntPlayer.playerParams;
                }

                if (handler.HandlerLocated)
                {
                    App.logWriter.WriteLog(string.Format("STARTING PROCESS - {0}", handler.player.Name));
                    handler.ExecHandler(App.selectedLibrary,mediaEntity, ucPlayerBG.playerParams, true);
                }

            }
            catch (Exception ex)
            { App.logWriter.WriteLog($"Media test failed, Error : {ex.Message}"); }
        }

        private void btnFileSelect_Click(object sender, RoutedEventArgs e)
        {
            forms.OpenFileDialog dialog = new forms.OpenFileDialog();
            dialog.Multiselect = false;
            // The configured pattern serves as both caption and filter: "*.mp3;*.mp4" gives "Media
            // Files (*.mp3;*.mp4)|*.mp3;*.mp4".
            dialog.Filter = string.Format("Media Files ({0})|{0}", App.config.fileTypes);
            var result = dialog.ShowDialog();
            if (result == forms.DialogResult.OK)
            {
                //--set path into the textbox
                txtFilePath.Text = dialog.FileName;
            }
        }

        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            // Spaces become '+' in the query, so "My Song" by "Some Band" searches for
            // lyrics+My+Song+Some+Band.
            MediaHandler.ShellExec(string.Format("http://www.google.com/search?q=lyrics+{0}+{1}", mediaEntity.mediaName.Trim().Replace(' ', '+'), mediaEntity.artistName.Trim().Replace(' ', '+')));
        }

        private void btnLyrics_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The overlay dims this dialog while the lyrics dialog is open; the finally block
                // removes it even if that dialog throws.
                this.ShowOverlayAsync();

                var dlgLyricsBatch = new DialogLyricsBatch(mediaEntity.entityKey);
                dlgLyricsBatch.Owner = this;
                var result = dlgLyricsBatch.ShowDialog();
                if ((result == true) && (result != null))
                {
                    // Re-reads the wiki so lyrics written by the batch dialog show up here.
                    mediaWiki.Read(mediaEntity.entityKey);
                }
            }
            finally
            {
                this.HideOverlayAsync();
            }
        }

        private void btnLibraryPath_Click(object sender, RoutedEventArgs e)
        {
            mediaEntity.PopulateLibraryPath();
        }
    }
}
