/*
 * Dialog that downloads lyrics for one library entity or, when the entity is a folder, for its
 * contents, using a downloader picked from App.config.lyricDownloaders. The constructor loads the
 * entity and enables the folder tab only for folders. cbMethods_SelectionChanged sets scrapMethod
 * and a default name format, which menuParam_Click can extend with tags. btnScrap_Click either
 * runs the downloader directly for the single entity or hands all settings to a
 * ProcessLyricsDownloader shown in a modal DialogWait.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MahApps.Metro;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;

namespace KaraokeShell
{
    /// <summary>
    /// Interaction logic for DialogLyricsBatch.xaml
    /// </summary>
    public partial class DialogLyricsBatch : MetroWindow
    {
        public LyricDownloaders downloader;
        public long entityKey = 0;
        public string entityName = "";
        public string entityType = "folder";
        public string scrapMethod = "";

        public DialogLyricsBatch(Int64 nEntityKey)
        {
            InitializeComponent();

            entityKey = nEntityKey;

            // The combo items are the dictionary keys, which btnScrap_Click later uses to look the
            // downloader up again.
            foreach (var downloader in App.config.lyricDownloaders)
            {
                this.cbDownloaders.Items.Add(downloader.Key);
            }
            // If the entity cannot be loaded, the text boxes stay empty and entityName, entityType
            // and the tabs keep their defaults.
            if (App.mediaLibrary.GetEntity(entityKey, true))
            {
                entityName = App.mediaLibrary.entity.Name;
                this.txtArtist.Text = App.mediaLibrary.entity.Description;
                this.txtSong.Text = entityName;

                if (App.mediaLibrary.entity.entityType == MediaLibrary.ENTITY_TYPE_FOLDER)
                {
                    entityType = "folder";
                    this.tabFolders.IsEnabled = true;
                    this.tabFolders.IsSelected = true;
                }
                else
                {
                    entityType = "entity";
                    this.tabFolders.IsEnabled = false;
                    this.tabEntityOnly.IsSelected = true;
                }
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void menuParam_Click(object sender, RoutedEventArgs e)
        {
            // Inserts the clicked menu item's Tag at the caret and moves the caret past it; e.g.
            // text "A-" with the caret at 2 and tag "{Song}" gives "A-{Song}" with the caret at 8.
            int startIndex = this.txtNameFormat.SelectionStart;
            string insertTag = (sender as System.Windows.Controls.MenuItem).Tag.ToString();

            this.txtNameFormat.Text = this.txtNameFormat.Text.Insert(startIndex, insertTag);
            this.txtNameFormat.SelectionStart = startIndex + insertTag.Length;
        }

        private void btnScrap_Click(object sender, RoutedEventArgs e)
        {
            if (String.IsNullOrWhiteSpace(cbDownloaders.Text))
            {
                App.WriteLog("Select Lyric Downloader!");
                return;
            }
            downloader = App.config.lyricDownloaders[cbDownloaders.Text];
            // The single-entity path runs synchronously on the UI thread, and its success result
            // is not checked here.
            if (this.tabEntityOnly.IsEnabled && this.tabEntityOnly.IsSelected)
            {
                downloader.isTestMode = (this.cbTestMode.IsChecked == true);
                downloader.DownloadLyrics(entityKey, entityName, this.txtArtist.Text, this.txtSong.Text);
            }
            else
            {
                // scrapMethod is set only by cbMethods_SelectionChanged, so the folder path needs
                // a method picked first.
                if (String.IsNullOrWhiteSpace(scrapMethod))
                {
                    App.WriteLog("Select Scrap method!");
                    return;
                }
                DialogWait dialogWait = new DialogWait(App.GetResource("DIALOG_LYRICSDOWNOADER_TITLE"), App.GetResource("DIALOG_LYRICSDOWNOADER_DOWNLOADING"));
                dialogWait.process = new ProcessLyricsDownloader()
                {
                    downloader = downloader,
                    parentKey = entityKey,
                    parentName = entityName,
                    isTestMode = (this.cbTestMode.IsChecked == true),
                    scrapMethod = scrapMethod,
                    nameFormat = this.txtNameFormat.Text,
                    isScrapNewOnesOnly = (this.cbScrapNew.IsChecked == true),
                    isStopOnFailure = (this.cbStopOnFailure.IsChecked == true),
                };
                dialogWait.Owner = this;
                dialogWait.ShowDialog();
            }
            // In test mode the dialog stays open and the owner's log view is opened so the run can
            // be inspected; otherwise the dialog closes with DialogResult true whatever the
            // download outcome.
            if (this.cbTestMode.IsChecked == true)
            {
                LibraryTree wnd = this.Owner as LibraryTree;
                if (wnd != null)
                {
                    wnd.MenuLogFile_Click(null, null);
                }
            }
            else
            {
                this.DialogResult = true;
                this.Close();
            }
        }

        private void cbMethods_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedIndex is -1 when the selection is cleared, leaving no item to read.
            if (this.cbMethods.SelectedIndex <= -1)
            {
                return;
            }
            ListBoxItem item = (ListBoxItem)this.cbMethods.SelectedItem;
            scrapMethod = (string)item.Tag;
            // ENTITY presets a format; any other method clears it so a format from an earlier
            // choice is not carried over.
            switch (scrapMethod)
            {
                case "ENTITY":
                    this.txtNameFormat.Text = "{Artist} - {Song}";
                    break;
                default:
                    this.txtNameFormat.Text = "";
                    break;
            }
        }

        private void btnNameFormat_Click(object sender, RoutedEventArgs e)
        {
            // Anchors the tag menu to the dialog window before opening it.
            menuParams1.PlacementTarget = this;
            menuParams1.IsOpen = true;
        }

    }
}
