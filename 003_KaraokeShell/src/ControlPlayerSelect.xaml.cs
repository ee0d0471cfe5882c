/*
 * Lets the user either keep a media entity's default player or pick a named player and edit its
 * command-line parameters. InitPlayer fills the combo box from App.mediaPlayers and sets the "use
 * default" box from whether the entity has a selected player. The Checked and Unchecked handlers
 * load the default or the selected player into the fields, and lock or unlock them. CheckValidity
 * copies the current choice into the public player fields, so callers must call it before reading
 * them.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace KaraokeShell
{
    /// <summary>
    /// Interaction logic for ControlPlayerSelect.xaml
    /// </summary>
    public partial class ControlPlayerSelect : UserControl
    {
        /// <summary>
        /// Supplies selectedPlayer, playerParams and defaultPlayer to the handlers. It stays null
        /// in the designer, which is why the checkbox handlers test it.
        /// </summary>
        public MediaEntityVM mediaEntity;

        /// <summary>
        /// Output fields that only CheckValidity writes.
        /// </summary>
        public bool useDefault = true;
        public string playerID= String.Empty;
        public string playerName = String.Empty;
        public string playerParams = String.Empty;

        private string groupInfo = String.Empty;

        public string GroupInfo
        {
            get { return groupInfo; }
            set { groupInfo = value; }
        }

        public ControlPlayerSelect()
        {
            InitializeComponent();

            // Returns before App resources are read, because they are not available in the
            // designer.
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                // design code
                return;
            }

            mediaEntity = new MediaEntityVM();
            this.GroupInfo = App.GetResource("DIALOG_MEDIA_PLAYERGROUP");
        }

        public void  InitPlayer(MediaEntityVM media)
        {
            mediaEntity = media;

            // Combo items are the player names, so SelectedValue and Text later hold a name rather
            // than a key.
            foreach (PlayerVM player in App.mediaPlayers)
            {
                cbPlayers.Items.Add(player.Name);
            }

            // A blank selectedPlayer means the entity uses the default player.
            if (String.IsNullOrWhiteSpace(mediaEntity.selectedPlayer))
            {
                cbUseDefaulPlayer.IsChecked = true;

                cbPlayers.Text = "";
                txtParams.Text = "";
            }
            else
            {
                cbUseDefaulPlayer.IsChecked = false;

                cbPlayers.Text = mediaEntity.selectedPlayer;
                txtParams.Text = mediaEntity.playerParams;
            }

        }

        private void cbPlayers_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clearing the selection gives a blank key and empties the parameters.
            string key = (string) cbPlayers.SelectedValue;

            if (String.IsNullOrWhiteSpace(key))
            {
                txtParams.Text = "";
                return;
            }
            else if (key == mediaEntity.selectedPlayer)
            {
                txtParams.Text = mediaEntity.playerParams;
                return;
            }

            txtParams.Text = App.mediaPlayers.Locate(key).CommandLine;
        }

        private void cbUseDefaulPlayer_Checked(object sender, RoutedEventArgs e)
        {

            // The default player is shown only when config.mediaHandlers has it as a key.
            // Otherwise both fields are blanked.
            if (mediaEntity != null && App.config.mediaHandlers.ContainsKey(mediaEntity.defaultPlayer))
            {
                cbPlayers.Text = mediaEntity.defaultPlayer;
                txtParams.Text = App.mediaPlayers.Locate(mediaEntity.defaultPlayer).CommandLine;
            }
            else
            {
                cbPlayers.Text = "";
                txtParams.Text = "";
            }

            // In default mode nothing can be edited, so CheckValidity ignores the field contents.
            cbPlayers.IsEnabled = false;
            txtParams.IsEnabled = false;
            btnParamsMacro.IsEnabled = false;
        }

        private void cbUseDefaulPlayer_Unchecked(object sender, RoutedEventArgs e)
        {

            // The stored choice is restored only if it is still a configured handler.
            if (mediaEntity != null && App.config.mediaHandlers.ContainsKey(mediaEntity.selectedPlayer))
            {
                cbPlayers.Text = mediaEntity.selectedPlayer;
                txtParams.Text = mediaEntity.playerParams;
            }
            else
            {
                cbPlayers.Text = "";
                txtParams.Text = "";
            }

            cbPlayers.IsEnabled = true;
            txtParams.IsEnabled = true;
            btnParamsMacro.IsEnabled = true;
        }

        /// <summary>
        /// Default mode clears the three player fields and always passes. Otherwise playerID is the
        /// PlayerKey of the first player whose Name equals the combo text, or "" for a typed name
        /// that matches none. The fields are filled even when validation then fails. Only the first
        /// blank field, name before params, is reported and focused.
        /// </summary>
        public bool CheckValidity()
        {
            bool res = true;

            if (cbUseDefaulPlayer.IsChecked == true)
            {
                useDefault = true;

                playerID = "";
                playerName = "";
                playerParams = "";
            }
            else
            {
                useDefault = false;

                PlayerVM selectedPlayer = App.mediaPlayers.FirstOrDefault(p => p.Name == cbPlayers.Text);
                playerID = selectedPlayer != null ? selectedPlayer.PlayerKey.ToString() : "";
                playerName = cbPlayers.Text;
                playerParams = txtParams.Text;

                if (String.IsNullOrWhiteSpace(cbPlayers.Text))
                {
                    App.logWriter.DisplayLog(String.Format(App.GetResource("MESSAGE_MISSING_ENTRY"), App.GetResource("DIALOG_PLAYERCONFIG_PLAYERNAME")));
                    cbPlayers.Focus();
                    res = false;
                }
                else if (String.IsNullOrWhiteSpace(txtParams.Text))
                {
                    App.logWriter.DisplayLog(String.Format(App.GetResource("MESSAGE_MISSING_ENTRY"), App.GetResource("DIALOG_PLAYERCONFIG_PARAMS")));
                    txtParams.Focus();
                    res = false;
                }
            }

            return res;
        }
    }

}
