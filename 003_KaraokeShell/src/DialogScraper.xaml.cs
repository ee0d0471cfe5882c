/*
 * A modal MetroWindow that collects scraping options for one library entity and starts the scrape.
 * The constructor loads the entity by key from App.mediaLibrary and picks the tab. For a folder it
 * enables the folder tab and fills the artist box from the name. For any other entity it disables
 * the folder tab and fills artist from Description and album from Name. Pressing Scrap copies the
 * checkbox states into the shared Scrapers instance, then either scrapes the single entity at once
 * or hands a ProcessScraper to a DialogWait that runs it. Callers open the dialog through
 * ScrapWiki, which dims the parent while it is shown.
 */
using System.Windows;
using MahApps.Metro.Controls;
using System.Windows.Controls;

namespace KaraokeShell
{
    // Interaction logic for DialogScraper.xaml
    public partial class DialogScraper : MetroWindow
    {
        /// <summary>
        /// The same Scrapers instance is passed to the ProcessScraper in btnScrap_Click, so the
        /// update flags set on it here reach the folder scrape.
        /// </summary>
        public Scrapers scraper = new Scrapers();
        public string entityName = "";
        public string entityType = "folder";
        /// <summary>
        /// Stays empty until an item is chosen in cbMethods, and the folder path refuses to run
        /// while it is empty.
        /// </summary>
        public string scrapMethod = "";
        public long entityKey;

        public DialogScraper(long nEntityKey)
        {
            InitializeComponent();

            // Initial at startup
            entityKey = nEntityKey;

            // Fill the scraper selector list
            scraper.LoadScrapers();
            scraper.FillSelector(cbScrapers);

            // Get entity name
            if (App.mediaLibrary.GetEntity(entityKey, true)) {
                entityName = App.mediaLibrary.entity.Name;
                if (App.mediaLibrary.entity.entityType == MediaLibrary.ENTITY_TYPE_FOLDER) {

                    // It's folder
                    entityType = "folder";
                    tabFolders.IsEnabled = true;
                    tabFolders.IsSelected = true;
                    txtArtist.Text = App.mediaLibrary.entity.Name;
                }
                else {

                    // It's not a folder
                    entityType = "entity";
                    tabFolders.IsEnabled = false;
                    tabEntityOnly.IsSelected = true;
                    txtArtist.Text = App.mediaLibrary.entity.Description;
                    txtAlbum.Text = App.mediaLibrary.entity.Name;
                }
            }
        }

        /// <summary>
        /// Returns true only when the dialog ends with DialogResult true, which btnScrap_Click sets
        /// outside test mode; Cancel or closing the window gives false.
        /// </summary>
        public bool ScrapWiki(MetroWindow parentWindow)
        {
            try {
                parentWindow.ShowOverlayAsync();
                Owner = parentWindow;
                if (ShowDialog() == false) {
                    return false;
                }
            }
            finally {
                // Runs even if ShowDialog throws, so the parent is never left dimmed.
                parentWindow.HideOverlayAsync();
            }
            return true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void menuParam_Click(object sender, RoutedEventArgs e)
        {
            // Inserts the clicked item's Tag at the caret and moves the caret past it; with the
            // caret at 3 and the tag "{Album}" (7 characters), the caret ends at 10.
            int orig = txtNameFormat.SelectionStart;
            string replaceString = (sender as MenuItem).Tag.ToString();
            txtNameFormat.Text = txtNameFormat.Text.Insert(orig, replaceString);
            txtNameFormat.SelectionStart = orig + replaceString.Length;
        }

        private void btnScrap_Click(object sender, RoutedEventArgs e)
        {

            // An empty scraper box only logs and keeps the dialog open for another try.
            if (string.IsNullOrWhiteSpace(cbScrapers.Text)) {
                App.WriteLog("Select scraper!");
                return;
            }

            scraper.isTestMode = cbTestMode.IsChecked.GetValueOrDefault() == true;
            // The update flags are set here for both paths; the folder path must have them before
            // ShowDialog, because the worker thread starts once the wait dialog is shown.
            scraper.isUpdateWiki = cbUpdateWiki.IsChecked.GetValueOrDefault() == true;
            scraper.isUpdateImage = cbUpdateImage.IsChecked.GetValueOrDefault() == true;
            scraper.isUpdateWikiNewOnly = cbUpdateWikiOnlyNew.IsChecked.GetValueOrDefault() == true;
            scraper.isUpdateImageNewOnly = cbUpdateImageOnlyNew.IsChecked.GetValueOrDefault() == true;

            // The entity path is taken only when its tab is both enabled and selected; otherwise
            // the folder path runs.
            if (tabEntityOnly.IsEnabled && tabEntityOnly.IsSelected) {
                scraper.ScrapEntity(cbScrapers.Text, entityKey, entityName, entityType, txtArtist.Text, txtAlbum.Text, "");
            }
            else {

                if (string.IsNullOrWhiteSpace(scrapMethod)) {
                    App.WriteLog("Select Scrap method!");
                    return;
                }

                // ShowDialog below blocks until the wait dialog closes, so the overlay covers this
                // dialog for the whole folder scrape.
                this.ShowOverlayAsync();

                var dialogWaiter = new DialogWait(App.GetResource("DIALOG_SCRAP_TITLE"), App.GetResource("DIALOG_SCRAP_SCRAPING"));
                // DialogWait starts Run on its own thread as soon as it becomes visible, so every
                // field must be set here before ShowDialog.
                dialogWaiter.process = new ProcessScraper() {
                    parentKey = entityKey, 
                    parentName = entityName, 
                    isTestMode = cbTestMode.IsChecked.GetValueOrDefault() == true,
                    scraperName = cbScrapers.Text, 
                    scrapMethod = scrapMethod,
                    nameFormat = txtNameFormat.Text,
                    // Entities scraped before are skipped only when a "new ones only" box is
                    // ticked and neither "update" box would write to them.
                    isScrapNewOnesOnly = (scraper.isUpdateWikiNewOnly || scraper.isUpdateImageNewOnly) && !scraper.isUpdateWiki && !scraper.isUpdateImage,
                    isStopOnFailure = cbStopOnFailure.IsChecked.GetValueOrDefault() == true,
                    scraper = scraper
                };

                dialogWaiter.Owner = this;
                dialogWaiter.ShowDialog();

                this.HideOverlayAsync();
            }

            // Display log window in tester mode
            if (scraper.isTestMode) {
                // Started from the Wiki box of the song or folder dialog, the owner is that
                // dialog and the LibraryTree is its owner.
                var mainWindow = (Owner as LibraryTree) ?? (Owner?.Owner as LibraryTree);
                if (mainWindow != null) {
                    mainWindow.MenuLogFile_Click(null, null);
                }
                // Test mode returns without a DialogResult, so the dialog stays open for another
                // run.
                return;
            }

            // Makes ScrapWiki return true to its caller.
            DialogResult = true;
            Close();
        }

        private void cbMethods_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The index is -1 when the selection is cleared; scrapMethod then keeps its previous
            // value.
            if (cbMethods.SelectedIndex > -1) {
                var selected = (ListBoxItem)cbMethods.SelectedItem;
                scrapMethod = (string)selected.Tag;
                // Each method resets txtNameFormat: "FL_AA" gets "{Artist} - {Album}", "ENTITY"
                // gets "{Artist} - {Song}", and any other tag clears it, so a typed format is lost
                // when the method changes.
                switch (scrapMethod) {
                    case "FL_A_A": {
                            txtNameFormat.Text = "";
                            break;
                        };
                    case "FL_AA": {
                            txtNameFormat.Text = "{Artist} - {Album}";
                            break;
                        };
                    case "FL_A": {
                            txtNameFormat.Text = "";
                            break;
                        };
                    case "ENTITY": {
                            txtNameFormat.Text = "{Artist} - {Song}";
                            break;
                        };
                    default: {
                            txtNameFormat.Text = "";
                            break;
                        }
                }

          }
        }

        private void btnNameFormat_Click(object sender, RoutedEventArgs e)
        {
            // The parameter menu opens relative to this window, and its items insert through
            // menuParam_Click.
            menuParams1.PlacementTarget = this;
            menuParams1.IsOpen = true;

        }

        /// <summary>
        /// Each of the four checkbox handlers makes an update box and its new-only partner
        /// exclusive: ticking one clears the other, while unticking leaves the partner as it is.
        /// </summary>
        private void cbUpdateWiki_Click(object sender, RoutedEventArgs e)
        {
            if (cbUpdateWiki.IsChecked.GetValueOrDefault() == true) {
                cbUpdateWikiOnlyNew.IsChecked = false;
            }
        }

        private void cbUpdateWikiOnlyNew_Click(object sender, RoutedEventArgs e)
        {
            if (cbUpdateWikiOnlyNew.IsChecked.GetValueOrDefault() == true) {
                cbUpdateWiki.IsChecked = false;
            }
        }

        private void cbUpdateImage_Click(object sender, RoutedEventArgs e)
        {
            if (cbUpdateImage.IsChecked.GetValueOrDefault() == true) {
                cbUpdateImageOnlyNew.IsChecked = false;
            }
        }

        private void cbUpdateImageOnlyNew_Click(object sender, RoutedEventArgs e)
        {
            if (cbUpdateImageOnlyNew.IsChecked.GetValueOrDefault() == true) {
                cbUpdateImage.IsChecked = false;
            }
        }
    }
}
