/*
 * Shows an about box sized to its parent window, with the assembly version, the license state and
 * a table of license limits read from App.config. The constructor sets the window chrome and theme
 * brushes, fills the text fields, and then builds the LicenseFeature list that lvFeatures
 * displays. Mouse-down events on the dialog are marked handled, and the OK button closes it. The
 * hyperlink handler opens eula.rtf from the program folder with the shell's associated program.
 */
using MahApps.Metro.Controls;
using System;
using System.Windows;
using System.Windows.Input;
using System.Reflection;
using System.Collections.Generic;
using System.IO;
using MahApps.Metro;

namespace KaraokeShell
{
    /// <summary>
    /// One row of the features list: a feature label and its limit, both as display strings.
    /// </summary>
    public class LicenseFeature
    {
        public string       Feature     { get; set; }
        public string       Limit       { get; set; }

        public LicenseFeature() {}
    }

    /// <summary>
    /// Interaction logic for DialogAbout.xaml
    /// </summary>
    public partial class DialogAbout : MetroWindow
    {
        private Window parent;
        private List<LicenseFeature>    licenseFeatures    = new List<LicenseFeature>();

        public DialogAbout(Window _parent)
        {
            this.parent = _parent;
            InitializeComponent();

            this.ShowInTaskbar = false;
            this.ShowActivated = true;
            this.ResizeMode = System.Windows.ResizeMode.NoResize;
            this.WindowStyle = WindowStyle.None;
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            this.ShowTitleBar = false;
            this.ShowCloseButton = false;
            this.WindowTransitionsEnabled = false;

            // Background and glow come from the current theme resources. Any exception while
            // fetching the accent brush is ignored, so the dialog still opens.
            this.Background = ThemeManager.GetResourceFromAppStyle(this, "WhiteColorBrush") as System.Windows.Media.Brush;
            try
            {
                this.GlowBrush = TryFindResource("AccentColorBrush") as System.Windows.Media.SolidColorBrush;
            }
            catch (Exception) { }

            // Width follows the parent's current width, and height grows with the content but not
            // below a quarter of the parent's height. For example, a 1200x800 parent gives a
            // dialog 1200 wide and at least 200 tall.
            this.Width          = parent.ActualWidth;
            this.MinHeight      = parent.ActualHeight / 4;
            this.SizeToContent  = SizeToContent.Height;

            lblDialogTitle.Content = "Karaoke Shell";
            txtDialogMessage.Text = "TELVEVEX Software. (c) 2013-2015 v" + string.Format("{0}", Assembly.GetExecutingAssembly().GetName().Version.ToString());
            // An empty serial key marks the personal edition, which is shown without a licensee
            // line.
            if (App.config.serialKey.IsEmpty())
            {
                txtLicense.Text = "Personal Version";
                txtLicensedTo.Text = string.Empty;  // not needed since this is personal
            }
            else
            {
                txtLicense.Text = "Product Code : " + App.config.serialKey;
                txtLicensedTo.Text = "Licensed To : " + App.config.customerName;
            }

            LoadFeatures();
        }

        private void LoadFeatures()
        {
            licenseFeatures.Clear();
            // For the numeric limits, 0 or below shows Unlimited. Other values are formatted with
            // N0 group separators, e.g. 2500 shows as 2,500 in an English culture.
            licenseFeatures.Add(new LicenseFeature() { Feature = "Library Count", Limit = App.config.libraryCount > 0 ? App.config.libraryCount.ToString("N0") : "Unlimited" });
            licenseFeatures.Add(new LicenseFeature() { Feature = "Database limit", Limit = App.config.libraryLimit > 0 ? App.config.libraryLimit.ToString("N0") : "Unlimited" });
            licenseFeatures.Add(new LicenseFeature() { Feature = "Queue Size", Limit = App.config.queueSize > 0 ? App.config.queueSize.ToString("N0") : "Unlimited" });
            licenseFeatures.Add(new LicenseFeature() { Feature = "Remote Controls", Limit = App.config.remoteCount > 0 ? App.config.remoteCount.ToString("N0") : "Unlimited" });

            // The boolean permissions map to the text allowed or not allowed.
            licenseFeatures.Add(new LicenseFeature() { Feature = "Singer Announce", Limit = App.config.queueAnounceAllowed ? "allowed" : "not allowed" });
            licenseFeatures.Add(new LicenseFeature() { Feature = "Singer Picture", Limit = App.config.queueRequestPictureAllowed ? "allowed" : "not allowed" });
            licenseFeatures.Add(new LicenseFeature() { Feature = "Singer Name", Limit = App.config.queueRequestNameAllowed ? "allowed" : "not allowed" });
            licenseFeatures.Add(new LicenseFeature() { Feature = "Vote Feature", Limit = App.config.voteAllowed ? "allowed" : "not allowed" });

            licenseFeatures.Add(new LicenseFeature() { Feature = "Admin Access", Limit = App.config.adminRemote ? "allowed" : "not allowed" });
            licenseFeatures.Add(new LicenseFeature() { Feature = "Advanced Remote ", Limit = App.config.advancedRemote ? "allowed" : "not allowed" });

            // The list is bound only after it is complete, because a plain List does not notify
            // the view of later additions.
            lvFeatures.ItemsSource = licenseFeatures;
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Marking the event handled stops it from bubbling on to parent elements.
        /// </summary>
        private void dlgMessage_MouseDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// The link's own Uri is not used: the file opened is always eula.rtf under
        /// App.config.exePath. A failure to start the viewer is only logged, and the user sees
        /// nothing.
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            e.Handled = true;
            try
            {
                System.Diagnostics.Process proc = new System.Diagnostics.Process();
                proc.StartInfo.UseShellExecute = true;
                proc.StartInfo.FileName = System.IO.Path.Combine(KaraokeShell.App.config.exePath, "eula.rtf");
                proc.Start();
            }
            catch (Exception ex)
            {
                App.logWriter.WriteLog(string.Format("Error openning EULA file : {0}", ex.Message));
            }
        }
    }
}
