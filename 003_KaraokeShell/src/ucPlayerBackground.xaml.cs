/*
 * Edits the background settings of one media library entity. Init loads a MediaPlayerParamsVM for
 * the given key, shows its image and video, and checks the radio button that matches its mode. The
 * radio buttons write their Tag into BGMode, and the file dialogs preview a chosen video or image.
 * Update copies a newly chosen image into the media library before calling the parameters' own
 * Update. Init must run before Update so that entityKey is set.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using MahApps.Metro.Controls;
using System.Data.SQLite;
using System.Windows.Threading;
using System.Windows.Forms;

namespace KaraokeShell
{
    /// <summary>
    /// Interaction logic for ucPlayerBackground.xaml
    /// </summary>
    public partial class ucPlayerBackground : System.Windows.Controls.UserControl
    {
        public MediaPlayerParamsVM playerParams { get; set; }
        /// <summary>
        /// Stays 0 until Init sets it; Update passes it when copying the image into the library.
        /// </summary>
        private long entityKey = 0;

        public ucPlayerBackground()
        {
            playerParams = new MediaPlayerParamsVM();
            InitializeComponent();
            // The theme combo box binds to the application-wide config, not to playerParams.
            cbMediaTheme.DataContext = App.config;
        }
        public void Init(long _entityKey)
        {
            entityKey = _entityKey;
            playerParams.Read(entityKey, App.mediaLibrary);
            cntBGImage.SetImage(playerParams.BGImage);
            // An empty video path leaves the player's source unchanged.
            if (!playerParams.BGVideo.IsEmpty()) cntBGVideo.Source = playerParams.BGVideo;

            // Mode codes are 1 for video, 2 for image, 3 for theme and 4 for color; any other
            // value, such as 0, selects None.
            switch (playerParams.BGMode)
            {
                case 1:
                    rbBGVideo.IsChecked = true;
                    break;
                case 2:
                    rbBGImage.IsChecked = true;
                    break;
                case 3:
                    rbBGTheme.IsChecked = true;
                    break;
                case 4:
                    rbBGColor.IsChecked = true;
                    break;
                default:
                    rbBGNone.IsChecked = true;
                    break;
            };
        }
        public bool IsModified()
        {
            return (playerParams.isModified);
        }

        public void Update()
        {
            // Only an image picked through the dialog is copied. The returned library path
            // replaces BGImage and marks the parameters modified.
            if (cntBGImage.imageChanged)
            {
                playerParams.BGImage = cntBGImage.CopyToLibrary("playerbg", App.mediaLibrary.Library, entityKey, false);
                playerParams.isModified = true;
            }
            playerParams.Update();
        }
        private void btnVideoFileSelect_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dlg1 = new OpenFileDialog();
            dlg1.Multiselect = false;
            dlg1.Filter = "Video Files (*.AVI;*.MP4;*.MOV)|*.AVI;*.MP4;*.MOV|All files (*.*)|*.*";

            DialogResult result1 = dlg1.ShowDialog();
            if (result1 == System.Windows.Forms.DialogResult.OK)
            {
                // The chosen path is shown in the text box and previewed at once.
                txtVideoFilePath.Text = dlg1.FileName;
                cntBGVideo.Source = txtVideoFilePath.Text;
            }
        }
        private void btnbgImageFileSelect_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dlg1 = new OpenFileDialog();
            dlg1.Multiselect = false;
            dlg1.Filter = "Image Files(*.BMP;*.JPG;*.GIF;*.PNG)|*.BMP;*.JPG;*.GIF;*.PNG|All files (*.*)|*.*";

            DialogResult result1 = dlg1.ShowDialog();
            if (result1 == System.Windows.Forms.DialogResult.OK) // Test result.
            {
                txtBGImageFilePath.Text = dlg1.FileName;
                cntBGImage.SetImage(txtBGImageFilePath.Text);
                // Flags the image so that Update copies it into the library.
                cntBGImage.imageChanged = true;
            }
        }
        private void rbBGMode_Checked(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.RadioButton _ctrl = (System.Windows.Controls.RadioButton)sender;
            if (_ctrl != null)
            {
                // Each mode radio button's Tag holds its mode number, which is converted to int
                // and stored as BGMode.
                playerParams.BGMode = Converter.To<int>(_ctrl.Tag);
            };
        }
    }

}
