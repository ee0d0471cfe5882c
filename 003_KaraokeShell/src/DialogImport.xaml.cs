/*
 * Collects settings for importing a folder of media files into the library folder parentKey. It
 * hands them to a ProcessImportDirectory run inside a modal DialogWait. OK runs a real import and
 * ends the dialog with true. Test runs the same import with isTestMode set and then opens the log
 * file, leaving the dialog open. Both validate first, and InitDialog must be called after
 * construction to seed the player control and defaults.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;

using System.Security.Policy;
using Forms = System.Windows.Forms;
using MahApps.Metro.Controls;
using System.Windows.Controls.Primitives;

namespace KaraokeShell
{
    /// <summary>
    /// Interaction logic for DialogImport.xaml
    /// </summary>
    public partial class DialogImport : MetroWindow
    {
        /// <summary>
        /// Target library folder key. It is -1 until the constructor sets it.
        /// </summary>
        public long parentKey = -1;
        /// <summary>
        /// Set by the OK or Test handler just before ImportDialog copies it into the importer.
        /// </summary>
        bool isTesting = false;

        /// <summary>
        /// A new, empty entity used only to seed the player control.
        /// </summary>
        MediaEntityVM playerEntity = new MediaEntityVM();

        public DialogImport(long key)
        {
            InitializeComponent();
            parentKey = key;
        }

        public void InitDialog()
        {
            cntPlayer.InitPlayer(playerEntity);

            txtLibraryPath.Text = App.mediaLibrary.GetLibraryPath(parentKey, true);
            txtFileExt.Text = App.config.fileTypes;
            cbCopy2Lib.IsChecked = App.config.isCopyFiles;
        }

        private Boolean CheckValidity()
        {
            // Runs the player control's validation first so that its playerID and playerParams are
            // set before ImportDialog reads them.
            if (!cntPlayer.CheckValidity())
                return false;

            // The import path must be an existing directory.
            if (!Directory.Exists(txtImportPath.Text))
            {
                App.logWriter.DisplayLog(String.Format(App.GetResource("MESSAGE_MISSING_PATH"), txtImportPath.Text));
                txtImportPath.Focus();
                return false;
            }

            if (String.IsNullOrWhiteSpace(txtFileExt.Text))
            {
                App.logWriter.DisplayLog(String.Format(App.GetResource("MESSAGE_MISSING_ENTRY"), App.GetResource("DIALOG_IMPORT_FILEEXT")));
                txtFileExt.Focus();
                return false;
            }

            return true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void btnFileSelect_Click(object sender, RoutedEventArgs e)
        {
            Forms.FolderBrowserDialog folderDlg = new Forms.FolderBrowserDialog();
            // The last folder is stored per window Name under "LastFolder". It is saved only when
            // the user confirms.
            folderDlg.SelectedPath = App.config.GetSetting(this.Name, "LastFolder", "");

            if (folderDlg.ShowDialog() != Forms.DialogResult.OK)
                return;

            txtImportPath.Text = folderDlg.SelectedPath;
            App.config.SaveSetting(this.Name, "LastFolder", folderDlg.SelectedPath);
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            if (!CheckValidity())
                return;

            isTesting = false;

            App.logWriter.WriteLog("Starting Import process!");

            this.ImportDialog();

            // Set to true even when the import failed, because ImportDialog logs errors and
            // returns normally.
            this.DialogResult = true;
        }

        private void btnTest_Click(object sender, RoutedEventArgs e)
        {
            if (!CheckValidity())
                return;

            isTesting = true;

            App.logWriter.WriteLog("Testing import process!");

            this.ImportDialog();

            // Opens the log through its shell file association so the test results can be read.
            ProcessStartInfo startInfo = new ProcessStartInfo()
            {
                UseShellExecute = true,
                FileName = App.logWriter.logFile
            };
            Process.Start(startInfo);
        }

        private void ImportDialog()
        {
            try
            {
                // ShowDialog below blocks until the wait dialog closes, so the log and count lines
                // run after the process ends.
                DialogWait waitDlg = new DialogWait(App.GetResource("DIALOG_IMPORT_STATUSTITLE"),App.GetResource("DIALOG_IMPORT_IMPORTING"));

                ProcessImportDirectory importer = new ProcessImportDirectory();

                importer.isTestMode = this.isTesting;
                importer.parentKey = parentKey;
                importer.importLibPath = App.mediaLibrary.GetLibraryPath(parentKey, true);
                importer.importDirPath = txtImportPath.Text;
                importer.importSubFolders = cbImportSubFolders.IsChecked;
                importer.copyFolders = cbCopyFolders.IsChecked;
                importer.copyToLib = cbCopy2Lib.IsChecked;
                importer.fileExtLike = txtFileExt.Text;
                importer.fileNamesLike = txtFileNames.Text;

                importer.copySameNameFiles  = cbCopy2LibAll.IsChecked;
                importer.duplicateFilter = cbIgnoreDup.IsChecked;
                importer.playerID = cntPlayer.playerID;
                importer.playerParams = cntPlayer.playerParams;

                waitDlg.process = importer;

                waitDlg.Owner = this;
                waitDlg.ShowDialog();

                importer.SaveProcessLog();

                App.logWriter.WriteLog(String.Format("Imported {0} files", importer.nImportedFiles));

                App.mediaLibrary.GetEntityCount();
            }
            catch (Exception ex)
            {
                // Only the message is logged. The exception is not rethrown.
                App.logWriter.WriteLog(String.Format("Error importing media : {0}", ex.Message));
            }
        }

        private void btnRegexHelp_Click(object sender, RoutedEventArgs e)
        {
            // Opens a reference page on regular expressions through the shell.
            MediaHandler.ShellExec("http://en.wikipedia.org/wiki/Regular_expression");
        }
    }

}
