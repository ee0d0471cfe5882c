/*
 * Edits the lyric downloader entries kept in the app's XML configuration. The combo lists each
 * downloader by name plus a trailing "new" item, and picking an entry fills the form from
 * App.config.lyricDownloaders. OK runs CheckValidity and asks for confirmation. It then either
 * imports a newly built Downloader element or rewrites the picked entry's child elements through
 * SaveConfig, and in both cases saves the file and reloads the dictionary before closing. The test
 * tab builds a temporary LyricDownloaders from the form and runs it for an artist or song, showing
 * the lyric it returns.
 */
using MahApps.Metro.Controls.Dialogs;
using System;
using System.Xml;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace KaraokeShell {
    /// <summary>
    /// Interaction logic for DialogLyricDownloaders.xaml
    /// </summary>
    public partial class DialogLyricDownloaders : MahApps.Metro.Controls.MetroWindow {

        /// <summary>
        /// True until an existing entry is picked in the combo; OK uses it to choose between
        /// appending a new Downloader node and editing the one named by downloaderName.
        /// </summary>
        bool bAddingNew = true;
        /// <summary>
        /// Name of the entry last loaded from the combo. SaveConfig and the rename step in OK find
        /// the XML node by it, so it must keep the old name until every field write is done.
        /// </summary>
        string downloaderName = "";
        /// <summary>
        /// Set by CheckValidity just before it returns false; the OK handler shows it in its error
        /// dialog.
        /// </summary>
        string errorMsg = string.Empty;

        public DialogLyricDownloaders() {
            InitializeComponent();
            // The test tab starts hidden and is shown only once an existing downloader is picked.
            tabDownloaderTest.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Adds the names in dictionary order and the "new" item last. The selection handler treats
        /// the last index as "new", so nothing may be added after it. Its only call here is from
        /// Window_Loaded_1.
        /// </summary>
        public void LoadDownloaders() {
            foreach (LyricDownloaders ld in App.config.lyricDownloaders.Values) {
                cbLyrics.Items.Add(ld.downloaderName);
            }
            cbLyrics.Items.Add(App.GetResource("DIALOG_LYRICSCONFIG_NEW"));
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e) {
            // Setting DialogResult throws unless the window was opened with ShowDialog, hence the
            // modal check; the OK handler does the same before closing.
            if (System.Windows.Interop.ComponentDispatcher.IsThreadModal) {
                DialogResult = false;
            }
            Close();
        }

        private void ComboBox_SelectionChanged_1(object sender, SelectionChangedEventArgs e) {
            // A cleared selection (-1) leaves the form as it is.
            if (cbLyrics.SelectedIndex < 0) {
                e.Handled = true;
                return;
            }

            // The last item is the "new" placeholder; with three downloaders, for example, it sits
            // at index 3 of a four-item list.
            if (cbLyrics.SelectedIndex == cbLyrics.Items.Count - 1) { //New
                bAddingNew = true;

                txtLyricsPath.Text = "";
                txtParams.Text = "";
                txtResultFile.Text = "";
                cbOutput.SelectedIndex = -1;
                tabDownloaderTest.Visibility = System.Windows.Visibility.Collapsed;

                return;
            }
            bAddingNew = false;

            // The combo text here is one of the names LoadDownloaders listed, and this lookup
            // relies on the dictionary being keyed by those same names.
            LyricDownloaders ld = App.config.lyricDownloaders[ cbLyrics.SelectedItem.ToString() ];
            downloaderName = ld.downloaderName;
            txtLyricsPath.Text = ld.handlerPath;
            txtParams.Text = ld.commandParam;
            // Output index 1 means console output and 0 means a result file. CheckValidity, the
            // test run and the XML written by OK all use this mapping.
            cbOutput.SelectedIndex = ld.resultConsole ? 1 : 0;
            txtResultFile.Text = ld.resultFile;
            tabDownloaderTest.Visibility = System.Windows.Visibility.Visible;
        }

        private void Window_Loaded_1(object sender, RoutedEventArgs e) {
            LoadDownloaders();
        }

        /// <summary>
        /// Checks the form from top to bottom and stops at the first gap, leaving its message in
        /// errorMsg. The name may not be blank or the "new" placeholder text itself, and a result
        /// file is required only when output index 0 (file) is chosen.
        /// </summary>
        bool CheckValidity() {
            if (string.IsNullOrWhiteSpace(cbLyrics.Text) || cbLyrics.Text == App.GetResource("DIALOG_LYRICSCONFIG_NEW")) {
                errorMsg = string.Format(App.GetResource("MESSAGE_MISSING_ENTRY"), App.GetResource("DIALOG_LYRICSCONFIG_NAME"));
                return false;
            }
            if (string.IsNullOrWhiteSpace(txtLyricsPath.Text)) {
                errorMsg = string.Format(App.GetResource("MESSAGE_MISSING_FILE"), txtLyricsPath.Text);
                return false;
            }
            if (string.IsNullOrWhiteSpace(txtParams.Text)) {
                errorMsg = string.Format(App.GetResource("MESSAGE_MISSING_ENTRY"), App.GetResource("DIALOG_LYRICSCONFIG_PARAMS"));
                return false;
            }
            if (cbOutput.SelectedIndex < 0) {
                errorMsg = string.Format(App.GetResource("MESSAGE_MISSING_ENTRY"), App.GetResource("DIALOG_LYRICSCONFIG_OUTPUTTYPE"));
                return false;
            }

            if (cbOutput.SelectedIndex==0 && string.IsNullOrWhiteSpace(txtResultFile.Text)) {
                errorMsg = string.Format(App.GetResource("MESSAGE_MISSING_ENTRY"), App.GetResource("DIALOG_LYRICSCONFIG_RESULTFILE"));
                return false;
            }
            return true;
        }


        /// <summary>
        /// The window closes only after the save finishes. If an exception reaches the outer catch,
        /// it is logged and the dialog stays open with the form as typed.
        /// </summary>
        private async void btnOk_Click(object sender, RoutedEventArgs e) {
            if (!CheckValidity()) {
                await MahApps.Metro.Controls.Dialogs.DialogManager.ShowMessageAsync(
                                                    this,
                                                    App.GetResource("COMMON_ERROR"),
                                                    errorMsg);
                return;
            }

            // downloaderName is still empty or the last selected entry when adding new; it is only set
            // to the typed name after confirmation.
            MessageDialogResult result = await MahApps.Metro.Controls.Dialogs.DialogManager.ShowMessageAsync(
                    this,
                    App.GetResource("DIALOG_LYRICSCONFIG_CONFIRM"),
                    App.GetResource("DIALOG_LYRICSCONFIG_ASK2SAVE").FormatWith(downloaderName),
                    MessageDialogStyle.AffirmativeAndNegative);


            // Declining leaves both the XML and the form untouched.
            if (result == MessageDialogResult.Negative) {
                return;
            }

            try {
                if (bAddingNew) {
                    downloaderName = cbLyrics.Text;
                    // Path and Params sit in CDATA; the name and result file are escaped, so an
                    // apostrophe or ampersand in them reads back as typed.
                    string newContent = string.Format(
                    @"<?xml version='1.0' encoding='utf-8' ?>
                                                    <Downloader Name='{0}'>
                                                        <Path Type='File'  Types='Exe Files (*.exe)|*.exe'><![CDATA[{1}]]></Path>
                                                        <Params><![CDATA[{2}]]></Params>
                                                        <ResultConsole>{3}</ResultConsole>
                                                        <ResultFile>{4}</ResultFile>
                                                    </Downloader>",
                    System.Security.SecurityElement.Escape(downloaderName),
                    txtLyricsPath.Text,
                    this.txtParams.Text,
                    cbOutput.SelectedIndex,
                    System.Security.SecurityElement.Escape(txtResultFile.Text) );
                    // The snippet is parsed in its own document and then imported, because
                    // AppendChild does not accept a node that belongs to another XmlDocument.
                    XmlDocument xd = new XmlDocument();
                    xd.LoadXml(newContent);
                    XmlNode root = App.config.configXml.SelectSingleNode("//Configuration/LyricDownloaders");
                    XmlNode impNode = root.OwnerDocument.ImportNode(xd.DocumentElement, true);
                    root.AppendChild(impNode);
                    // Saving the file and then rebuilding the dictionary keeps the file and the
                    // in-memory list in step.
                    App.config.configXml.Save(App.config.configFile);
                    App.config.LoadLyricDownloaders();
                    if (System.Windows.Interop.ComponentDispatcher.IsThreadModal) {
                        this.DialogResult = true;
                    }
                    this.Close();
                } else {
                    // Fields are written under the old downloaderName first, because the XPath in
                    // SaveConfig finds the node by its current Name attribute; renaming first
                    // would make those lookups miss.
                    SaveConfig("Path", txtLyricsPath.Text);
                    SaveConfig("Params", txtParams.Text);
                    // Stored as the digit 0 or 1, the same value the add branch writes into
                    // ResultConsole.
                    SaveConfig("ResultConsole", cbOutput.SelectedIndex.ToString());
                    SaveConfig("ResultFile", txtResultFile.Text);

                    // The name is trimmed here but not on add, so spaces around a renamed entry
                    // are dropped.
                    string newDownloaderName = cbLyrics.Text.Trim();
                    if (downloaderName != newDownloaderName) {
                        try {
                            // Same lookup as in SaveConfig without the child step. If no node
                            // matches, the attribute access throws; that is logged, and the field
                            // writes above are still saved.
                            string xpath = string.Format("//Configuration/LyricDownloaders/Downloader[@Name=\"{0}\"]", downloaderName);
                            XmlNode theNode = App.config.configXml.SelectSingleNode(xpath);
                            theNode.Attributes["Name"].InnerText = newDownloaderName;
                        } catch (Exception ex) {
                            App.logWriter.WriteLog(string.Format("Configuration write error: {0}, Error : {1}", downloaderName, ex.Message));
                        }
                    }

                    App.config.configXml.Save(App.config.configFile);
                    // The in-memory dictionary is reloaded, so the new name and values are picked
                    // up.
                    App.config.LoadLyricDownloaders();
                    if (System.Windows.Interop.ComponentDispatcher.IsThreadModal) {
                        this.DialogResult = true;
                    }
                    this.Close();
                }
            } catch (Exception ex) {
                App.logWriter.WriteLog(string.Format("Write player error, Error : {0}", ex.Message));
            }
        }

        /// <summary>
        /// Writes one child element of the downloader named by downloaderName; errors are logged, never
        /// thrown, so the caller saves even if one field failed.
        /// </summary>
        void SaveConfig(string nodeName, string nodeVal, bool cData = false) {
            try {
                string xpath = string.Format("//Configuration/LyricDownloaders/Downloader[@Name=\"{0}\"]/{1}", downloaderName, nodeName);
                // Only the first match is written. If no node matches, the write fails and the
                // catch below logs it.
                XmlNodeList nodes = App.config.configXml.SelectNodes(xpath);
                if (nodes != null) {
                    // With cData true the value is wrapped in a CDATA section. Every call in this
                    // class leaves it false, so InnerText replaces whatever the node held, CDATA
                    // included, with an escaped text node.
                    if (cData) {
                        XmlCDataSection cdata = App.config.configXml.CreateCDataSection(nodeVal);
                        nodes[0].InnerXml = cdata.OuterXml;
                    } else {
                        nodes[0].InnerText = nodeVal;
                    }
                }
            } catch (Exception ex) {
                App.logWriter.WriteLog(string.Format("Configuration write error: {0}, Error : {1}", nodeName, ex.Message));
            }
        }

        /// <summary>
        /// Lyric downloader exe file selector.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnFileSelect_Click(object sender, RoutedEventArgs e) {
            // With CheckFileExists and CheckPathExists set, the dialog refuses names that do not
            // exist on disk.
            System.Windows.Forms.OpenFileDialog ofd = new System.Windows.Forms.OpenFileDialog();
            ofd.CheckFileExists = true;
            ofd.CheckPathExists = true;
            ofd.DefaultExt = ".exe";
            ofd.Filter = "Executables (.exe)|*.exe|All Files (*.*)|*.*";
            if (ofd.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
                txtLyricsPath.Text = ofd.FileName;
                // Focus moves on to the parameters, the next field to fill.
                txtParams.Focus();
            }
        }

        private void btnParamsMacro_Click(object sender, RoutedEventArgs e) {
            // The menu's Tag records which TextBox its items insert into, and menuParam_Click
            // reads it back.
            menuParams.PlacementTarget = this;
            menuParams.IsOpen = true;
            menuParams.Tag = this.txtParams;
        }

        private void menuParam_Click(object sender, RoutedEventArgs e) {
            // Does nothing unless btnParamsMacro_Click has set the target TextBox first.
            TextBox tb = menuParams.Tag as TextBox;
            if (tb != null) {
                int lastSel = tb.SelectionStart;
                // Each menu item's Tag holds the macro text to insert.
                string insertText = (sender as MenuItem).Tag.ToString();
                int index = tb.SelectionStart;
                // The macro goes in at the caret; any selected text is kept, not replaced. The
                // caret is then moved past the insert, e.g. caret 3 plus "{Song}" (6 chars) gives
                // 9.
                tb.Text = tb.Text.Insert(index, insertText);
                tb.SelectionStart = lastSel + insertText.Length;
            }
        }

        private void btnRunTest_Click(object sender, RoutedEventArgs e) {
            try {
                // Cleared first so that output from an earlier run is not left on screen.
                txtLyricResult.Text = "";
                // Unlike OK, a failed check here returns silently; errorMsg is set but not shown.
                if (!CheckValidity()) {
                    return;
                }
                // Either the artist or the song is enough to run.
                if (string.IsNullOrWhiteSpace(txtArtist.Text) && string.IsNullOrWhiteSpace(txtSong.Text)) {
                    App.logWriter.DisplayLog("Enter Artist or Song name!");
                    txtArtist.Focus();
                    return;
                }
                // Built from the form rather than the dictionary, so unsaved edits can be tested;
                // isTestMode is set on this instance.
                LyricDownloaders ld = new LyricDownloaders();
                ld.downloaderName = cbLyrics.Text;
                ld.handlerPath = txtLyricsPath.Text;
                ld.commandParam = txtParams.Text;
                ld.resultConsole = cbOutput.SelectedIndex == 1;
                ld.resultFile = txtResultFile.Text;
                ld.isTestMode = true;

                App.logWriter.WriteLog(string.Format("STARTING PROCESS - {0}", ld.downloaderName));
                // A false return is only logged, and whatever resultLyric holds is still shown.
                if (!ld.ExecDownloader(txtArtist.Text, txtSong.Text)) {
                    App.logWriter.WriteLog("Lyric downloader returned error!");
                }
                txtLyricResult.Text = ld.resultLyric;
            } catch (Exception ex) {
                App.logWriter.WriteLog(string.Format("Test failed, Error : {0}", ex.Message));
            }
        }

    }
}
