/*
 * Applies one set of edits to several selected media entries at once. Three check boxes choose the
 * groups of changes: name and favorite, player settings, and image. The constructor fills the
 * artist list from the selection and initialises the player control from the last selected entry.
 * OK then writes the checked groups to each selected entry that is not a folder.
 */
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using MahApps.Metro.Controls.Dialogs;
using MahApps.Metro.Controls;
using System;

namespace KaraokeShell
{
    /// <summary>
    /// Interaction logic for DialogMultiEdit.xaml
    /// </summary>
    public partial class DialogMultiEdit : MetroWindow
    {
        public IList selectedEntities;
        private MediaEntityVM selectedEntity;
        /// <summary>
        /// This check box replaces the player group box header and decides whether player settings
        /// are applied.
        /// </summary>
        private CheckBox cbPlayer = new CheckBox() { Content = App.GetResource("DIALOG_MEDIA_PLAYERGROUP") };

        public DialogMultiEdit(IList _selected)
        {
            InitializeComponent();

            selectedEntities = _selected;

            // Override groupbox header
            cntPlayer.gbPlayer.Header = cbPlayer;

            for (int index = 0; index < selectedEntities.Count; index++)
            {
                selectedEntity = (MediaEntityVM)selectedEntities[index];
                // Each distinct artist name is listed once, so two entries by the same artist add
                // a single item.
                if (!cbArtistName.Items.Contains(selectedEntity.artistName)) cbArtistName.Items.Add(selectedEntity.artistName);
            }

            cntPlayer.InitPlayer(selectedEntity);
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // Fills cntPlayer's playerID and playerParams from the form, as DialogMedia does.
            if (cbPlayer.IsChecked == true && !cntPlayer.CheckValidity()) return;

            string fileName = string.Empty;
            if (cbImageChange.IsChecked == true && cntImage.imageChanged)
            {
                // The image is copied once, under the key of the last selected entry, and that
                // same file name is then given to every entry.
                fileName = cntImage.CopyToLibrary("multi", App.mediaLibrary.Library, selectedEntity.entityKey, true);
            }

            for (int index = 0; index < selectedEntities.Count; index++)
            {
                selectedEntity = (MediaEntityVM)selectedEntities[index];
                if (selectedEntity.entityType != MediaLibrary.ENTITY_TYPE_FOLDER)
                {
                    if (cbNameChange.IsChecked == true)
                    {
                        // A blank artist box keeps each entry's own artist, but the favorite flag
                        // is overwritten whenever this group is checked.
                        if (!string.IsNullOrWhiteSpace(cbArtistName.Text)) selectedEntity.artistName = cbArtistName.Text;
                        selectedEntity.isFavorite = cbFavorite.IsChecked == true;
                    }

                    if (cbPlayer.IsChecked == true)
                    {
                        selectedEntity.mediaPlayer = cntPlayer.playerID;
                        selectedEntity.playerParams = cntPlayer.playerParams;
                    }

                    if (cbNameChange.IsChecked == true || cbPlayer.IsChecked == true)
                    {
                        // Image changes are saved by UpdateImage below, so Update runs only for
                        // name or player changes.
                        selectedEntity.Update();
                    }

                    if (cbImageChange.IsChecked == true && cntImage.imageChanged)
                    {
                        selectedEntity.entityImagePath = fileName;
                        selectedEntity.UpdateImage();
                    }
                }

            }

            this.DialogResult = true;
            this.Close();
        }
    }
}
