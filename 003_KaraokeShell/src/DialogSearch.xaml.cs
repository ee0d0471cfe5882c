/*
 * Collects a keyword, a match mode and a set of places to search, and turns them into an SQL
 * WHERE-clause fragment left in searchQuery for the caller. The constructor makes the window a
 * borderless, screen-wide, topmost dialog. OK checks the input, builds the condition with the
 * library's collation name appended, and sets DialogResult to true, which closes a window opened
 * with ShowDialog. Cancel sets DialogResult to false instead. Input errors are shown as Metro
 * message dialogs, and the window stays open.
 */
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace KaraokeShell
{
    /// <summary>
    /// Interaction logic for DialogSearch.xaml
    /// </summary>
    public partial class DialogSearch : MetroWindow
    {
        // output fields
        public string searchQuery = string.Empty;
        public string errorMsg = string.Empty;

        public DialogSearch()
        {
            InitializeComponent();

            // do not show in taskbar
            ShowInTaskbar = false;
            ShowActivated = true;
            Topmost = true;
            ResizeMode = ResizeMode.NoResize;

            // widow position
            WindowStyle = WindowStyle.None;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;

            // widow size
            this.Width = System.Windows.SystemParameters.PrimaryScreenWidth;
            this.MinHeight = System.Windows.SystemParameters.PrimaryScreenHeight / 4.0;
            this.SizeToContent = System.Windows.SizeToContent.Height;

            // dialog styling
            ShowTitleBar = false;
            ShowCloseButton = false;
            WindowTransitionsEnabled = false;
            Background = MahApps.Metro.ThemeManager.GetResourceFromAppStyle(this, "WhiteColorBrush") as System.Windows.Media.Brush;
            try
            {
                // A missing accent resource leaves GlowBrush null, and any exception here is
                // swallowed so that the window still opens.
                GlowBrush = TryFindResource("AccentColorBrush") as System.Windows.Media.SolidColorBrush;
            }
            catch (Exception) { }
            // Attaching GlowWindowBehavior draws the GlowBrush border around this window without a
            // title bar.
            var behavior = new MahApps.Metro.Behaviours.GlowWindowBehavior();
            behavior.Attach(this);
        }

        // title bar drag move with mouse down on blank areas
        private void MetroWindow_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Every mouse-down on the window is marked handled, so it does not route any further.
            e.Handled = true;
        }

        private void buttonCancel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            DialogResult = false;
            this.Close();
        }

        private async void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            searchQuery = string.Empty;
            // An empty keyword stops here with an error message; searchQuery stays empty and the
            // dialog stays open.
            if (txtKeyword.Text.IsEmpty())
            {
                string errorMsg = string.Format(App.GetResource("MESSAGE_MISSING_ENTRY"), App.GetResource("DIALOG_SEARCH_KEYWORD"));
                await DialogManager.ShowMessageAsync(this, App.GetResource("COMMON_ERROR"), errorMsg, MessageDialogStyle.Affirmative);
            }
            else
            {
                string finalCondition = string.Empty;
                // The keyword is trimmed, and each single quote is doubled so an apostrophe stays
                // inside the SQL string literal; for example, Tom's becomes Tom''s.
                string keyword = this.txtKeyword.Text.Trim().Replace("'", "''");
                // Index 0 puts % on both sides of the keyword, index 1 only after it, and index 2
                // only before it. With "contains" and Tom's, the condition is LIKE '%Tom''s%'
                // followed by the collation name.
                switch (cbSearchType.SelectedIndex)
                {
                    case 0:// contains
                        finalCondition = " LIKE '%{0}%' {1} ".FormatWith(keyword, App.mediaLibrary.collateName);
                        break;
                    case 1:// starts with
                        finalCondition = "LIKE '{0}%' {1} ".FormatWith(keyword, App.mediaLibrary.collateName);
                        break;
                    case 2:// ends with
                        finalCondition = "LIKE '%{0}' {1} ".FormatWith(keyword, App.mediaLibrary.collateName);
                        break;
                }

                // build where clause
                if (this.cbSearchInSongName.IsChecked == true)
                {
                    // Each checked option adds one parenthesised condition, joined by OR after the
                    // first. For example, songs and artists together give (e.Name LIKE ... AND
                    // e.EntityType=1) OR (e.Description LIKE ... AND e.EntityType=1). The song,
                    // artist and file options match EntityType=1, the folder option matches
                    // EntityType=0, and the wiki and lyrics options test w. columns with no type
                    // filter.
                    searchQuery = " (e.Name {0} AND e.EntityType=1 ) ".FormatWith(finalCondition);
                }

                if (this.cbSearchInArtistName.IsChecked == true)
                {
                    searchQuery += (searchQuery.IsEmpty() ? "" : " OR ") + " (e.Description {0} AND e.EntityType=1 ) ".FormatWith(finalCondition);
                }

                if (this.cbSearchInFolderNames.IsChecked == true)
                {
                    searchQuery += (searchQuery.IsEmpty() ? "" : " OR ") + " (e.Name {0} AND e.EntityType=0 ) ".FormatWith(finalCondition);
                }

                if (this.cbSearchInWIKI.IsChecked == true)
                {
                    searchQuery += (searchQuery.IsEmpty() ? "" : " OR ") + " (w.Wiki {0} )".FormatWith(finalCondition);
                }

                if (this.cbSearchInLyrics.IsChecked == true)
                {
                    searchQuery += (searchQuery.IsEmpty() ? "" : " OR ") + " (w.Lyrics {0} )".FormatWith(finalCondition);
                }

                if (this.cbSearchInFiles.IsChecked == true)
                {
                    searchQuery += (searchQuery.IsEmpty() ? "" : " OR ") + " (e.Address {0} AND e.EntityType=1 ) ".FormatWith(finalCondition);
                }

                // If nothing is checked, searchQuery stays empty, so an error asks where to search
                // and the dialog stays open.
                if (searchQuery.IsEmpty())
                {
                    await DialogManager.ShowMessageAsync(this, App.GetResource("COMMON_ERROR"), App.GetResource("DIALOG_SEARCH_SELECTWHERETOSEARCH"), MessageDialogStyle.Affirmative);
                }
                else
                {
                    // Setting DialogResult closes the dialog; the caller reads searchQuery after
                    // that.
                    DialogResult = true;
                }
            }
        }
    }
}
