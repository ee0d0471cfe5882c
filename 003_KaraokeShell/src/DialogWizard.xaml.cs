/*
 * A first-run setup wizard that walks the user through tabs to choose a listen address and port,
 * prove it works with a temporary HTTP listener, pick a library name and folder, and optionally
 * name a new folder and an import source. Selecting a tab resets the icon and the Prev/Next state,
 * and Next validates the current tab before it advances. The Finish tab runs WizardRun, which
 * saves the address to config, creates the library, optionally creates the folder and imports,
 * then hides the wizard and opens the library window and the browser. WebServerTested, serverIP
 * and serverPort remember which address last answered a request. The static myself field lets the
 * static listener callback get back to this window.
 */
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Data;
using System.Web;
using System.Windows.Navigation;
using System.Windows.Threading;
using System.Windows.Media;

namespace KaraokeShell
{
    public partial class DialogWizard : MetroWindow
    {
        /// <summary>
        /// Set in the constructor; the static ListenerCallback has no instance of its own and
        /// reaches the window's UI through this field.
        /// </summary>
        public static DialogWizard myself;
        public TabItem selectedPage;
        public string lastError = string.Empty;
        public string libraryName = string.Empty;
        public string libraryPath = string.Empty;
        public LibraryVM newLibrary = new LibraryVM();
        public int importedCount;
        public bool libraryCreated;
        /// <summary>
        /// Key returned by MediaEntityVM.Create for the folder made on finish; it stays 0 until a
        /// folder is created, and ImportMedias uses it both as the parent key and to look up the
        /// target library path.
        /// </summary>
        public long newFolderKey;

        /// <summary>
        /// Trimmed address and port last given to the test listener; VerifyServerChanged compares
        /// the current inputs with these to decide whether an earlier success still counts.
        /// </summary>
        public string serverIP = string.Empty;
        public string serverPort = "80";
        /// <summary>
        /// One listener is reused for every test; StartTestServer replaces it with a new instance
        /// when starting fails.
        /// </summary>
        public HttpListener listener = new HttpListener();
        public bool WebServerTested;

        public DialogWizard()
        {
            InitializeComponent();
            myself = this;

            // Get Servers listen addresss
            IPHostEntry host = Dns.GetHostEntry(Dns.GetHostName());
            // Only IPv4 addresses are offered in the address list; IPv6 entries of the host are
            // skipped.
            foreach (IPAddress ip in host.AddressList)
            {
                if (ip.AddressFamily == AddressFamily.InterNetwork)
                {
                    cbServerIP.Items.Add(ip.ToString());
                }
            }

            // Populate Server settings
            cbServerIP.Text = App.config.listenAddress;
            txtServerPort.Text = App.config.listenPort;

            // Populate Library settings (Library default path) 
            txtLibraryName.Text = "My Library";
            txtLibraryPath.Text = Path.Combine(App.config.envPath, @"Library");

            // Populate Import settings (Default import media types is all video)
            txtImportFileTypes.Text = "*.kar, *.cdg, *.avi, *.mp4, *.mkv, *.wmv, *.mpg";
        }

        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (tabWizardPages.SelectedItem != null)
            {
                btnNext.Content = "Next";

                TabItem tab = (TabItem)tabWizardPages.SelectedItem;
                // Tabs are matched by their upper-cased Name, so each case must equal the XAML tab
                // name in upper case; an unmatched tab only gets the Next label reset and keeps
                // the earlier button states.
                switch (tab.Name.ToUpper())
                {
                    // Select Intro Tab
                    case "TABINTRO":
                        iconBrush.Visual = (Visual)Application.Current.FindResource("appbar_music_wifi");
                        btnPrev.IsEnabled = false;
                        btnNext.IsEnabled = true;
                        break;

                    // Select Address Tab
                    case "TABADDRESS":
                        iconBrush.Visual = (Visual)Application.Current.FindResource("appbar_network_home");
                        cbServerIP.Focus();
                        btnPrev.IsEnabled = true;
                        btnNext.IsEnabled = VerifyServerEntry();
                        break;

                    // Select Server Test Tab
                    case "TABSERVERTEST":
                        iconBrush.Visual = (Visual)Application.Current.FindResource("appbar_iphone");
                        // Each visit to the test tab starts a fresh listener unless the same IP
                        // and port have already answered, and Next stays disabled until a request
                        // arrives.
                        VerifyServerChanged();
                        btnPrev.IsEnabled = true;
                        btnNext.IsEnabled = WebServerTested;
                        break;

                    // Select Library Tab
                    case "TABLIBRARY":
                        iconBrush.Visual = (Visual)Application.Current.FindResource("appbar_database");
                        btnPrev.IsEnabled = true;
                        btnNext.IsEnabled = VerifyLibraryEntry();
                        break;

                    // Select Library Folders Tab
                    case "TABLIBRARYFOLDERS":
                        // The displayed folder layout is rebuilt from the current library path
                        // text on every visit, so edits made on the library tab show up here.
                        PopulateLibraryPaths();
                        iconBrush.Visual = (Visual)Application.Current.FindResource("appbar_folder_ellipsis");
                        btnPrev.IsEnabled = true;
                        btnNext.IsEnabled = true;
                        break;

                    // Select Import Tab
                    case "TABIMPORT":
                        iconBrush.Visual = (Visual)Application.Current.FindResource("appbar_disk_download");
                        btnPrev.IsEnabled = true;
                        btnNext.IsEnabled = VerifyImportEntry();
                        break;

                    // Select Finish Tab
                    case "TABFINISH":
                        btnNext.Content = "Finish";
                        btnPrev.IsEnabled = true;
                        btnNext.IsEnabled = true;
                        break;
                }
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnPrev_Click(object sender, RoutedEventArgs e)
        {
            if (tabWizardPages.SelectedIndex > 0)
            {
                tabWizardPages.SelectedIndex = tabWizardPages.SelectedIndex - 1;
            }
        }

        private async void btnNext_Click(object sender, RoutedEventArgs e)
        {
            // On the last tab nextIndex stays on the current index, so Next cannot move past the
            // end.
            int nextIndex = tabWizardPages.SelectedIndex;
            if (tabWizardPages.SelectedIndex < (tabWizardPages.Items.Count - 1))
                nextIndex = tabWizardPages.SelectedIndex + 1;

            bool result = true;

            if (tabWizardPages.SelectedItem != null)
            {
                TabItem tab = (TabItem)tabWizardPages.SelectedItem;
                // Tabs without a case here (server test, folders, import) advance with result
                // true; they are gated only through btnNext.IsEnabled.
                switch (tab.Name.ToUpper())
                {
                    // Select Intro Tab
                    case "TABINTRO":
                        break;

                    // Select Address Tab
                    case "TABADDRESS":
                        result = VerifyServerEntry();
                        break;

                    // Select Library Tab
                    case "TABLIBRARY":
                        result = VisualVerifyLibrary();
                        break;

                    // Select Wizard Finish Tab
                    case "TABFINISH":
                        // WizardRun is async void and is not awaited; the tab index is left
                        // unchanged because the wizard hides itself on success.
                        WizardRun();
                        return;
                }
            }

            // VisualVerifyLibrary sets lastError before returning false, and that text is what the
            // dialog shows.
            if (!result)
                await DialogManager.ShowMessageAsync(this, App.GetResource("COMMON_ERROR"), lastError);
            else
                tabWizardPages.SelectedIndex = nextIndex;
        }

        /// <summary>
        /// Wired to input events so that Next is enabled or disabled as the user types, before Next
        /// is ever pressed.
        /// </summary>
        private void ServerInfoValidate(object sender, RoutedEventArgs e)
        {
            btnNext.IsEnabled = VerifyServerEntry();
        }

        private void LibraryInfoValidate(object sender, RoutedEventArgs e)
        {
            btnNext.IsEnabled = VerifyLibraryEntry();
        }

        private void ImportInfoValidate(object sender, RoutedEventArgs e)
        {
            btnNext.IsEnabled = VerifyImportEntry();
        }

        private void btnCloseWizard_Click(object sender, RoutedEventArgs e)
        {
            // Skipping the wizard hides it and opens the library window without saving the server
            // address or creating a library. A test server still waiting is stopped first.
            if (listener != null && listener.IsListening) listener.Stop();
            LibraryTree frmLibTree = new LibraryTree();
            this.Hide();
            frmLibTree.Show();
        }

        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            // The link's absolute URI is handed to Process.Start, and marking the event handled
            // stops the WPF hyperlink from navigating on its own.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }

        private void btnLibraryPath_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
            dialog.Description = "Select Library Path";
            dialog.SelectedPath = App.config.envPath;
            dialog.ShowNewFolderButton = true;
            System.Windows.Forms.DialogResult result = dialog.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                txtLibraryPath.Text = dialog.SelectedPath;
                // Next enablement is recomputed right after the chosen folder is written into the
                // text box.
                LibraryInfoValidate(sender, e);
            }
        }

        private void btnImportPath_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
            dialog.Description = "Select Import Path";
            dialog.ShowNewFolderButton = false;
            System.Windows.Forms.DialogResult result = dialog.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                txtImportPath.Text = dialog.SelectedPath;
                ImportInfoValidate(sender, e);
            }
        }

        public async void WizardRun()
        {
            // The server address is persisted before the library is created, so it stays saved
            // even if creation fails.
            WriteServerAddress();
            if (CreateLibrary())
            {
                if (cbImport.IsChecked == true)
                {
                    bool done = true;
                    // A folder is created only when import is checked and a folder name was typed;
                    // if creating it fails, the import is skipped, and with no name the import
                    // uses newFolderKey as it stands.
                    if (!txtLibraryNewFolder.Text.IsEmpty() && !CreateLibraryFolder())
                    {
                        done = false;
                        await DialogManager.ShowMessageAsync(this, App.GetResource("COMMON_ERROR"), "Create Folder in library failed. Import will be skipped!");
                    }

                    if (done && !ImportMedias())
                    {
                        await DialogManager.ShowMessageAsync(this, App.GetResource("COMMON_ERROR"), "Import medias failed, Please manually import medias in Library Editor!");
                    }
                }

                // The wizard is hidden rather than closed, and the library window and browser open
                // whether or not the import succeeded. A test server still waiting is stopped first.
                if (listener != null && listener.IsListening) listener.Stop();
                this.Hide();
                // The empty-library flag is read after the folder and import steps, so it reflects
                // whatever they added.
                App.isStartedWithEmptyLibrary = newLibrary.mediaLibrary.GetEntityCount() < 1;
                LibraryTree frmLibTree = new LibraryTree();
                frmLibTree.Show();

                // Open the server address in the browser
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(txtServerFullAddress.Text));
            }
            else
            {
                // CreateLibrary logs its exception through logWriter, so the last logged message
                // explains the failure.
                await DialogManager.ShowMessageAsync(this, App.GetResource("COMMON_ERROR"), App.logWriter.lastMessage);
            }
        }

        public bool VerifyImportEntry()
        {
            // With import unchecked there is nothing to check, so the page never blocks Next.
            if (cbImport.IsChecked != true) return true;

            if (String.IsNullOrWhiteSpace(txtImportPath.Text))
            {
                return false;
            }
            if (String.IsNullOrWhiteSpace(txtImportFileTypes.Text))
            {
                return false;
            }
            if (!Directory.Exists(txtImportPath.Text))
            {
                return false;
            }
            return true;
        }

        public bool ImportMedias()
        {
            try
            {
                // The wait dialog is shown modally and runs the process, so the code after
                // ShowDialog only continues once the import has ended.
                DialogWait dialog = new DialogWait(App.GetResource("DIALOG_IMPORT_STATUSTITLE"), App.GetResource("DIALOG_IMPORT_IMPORTING"));
                ProcessImportDirectory importProcess = new ProcessImportDirectory();
                importProcess.isTestMode = false;
                importProcess.parentKey = newFolderKey;
                // Files are copied into the folder of the new entity, without descending into
                // subfolders, with the duplicate filter on and same-name files still copied.
                importProcess.importLibPath = newLibrary.mediaLibrary.GetLibraryPath(newFolderKey, true);
                importProcess.importDirPath = txtImportPath.Text.Trim();
                importProcess.importSubFolders = false;
                importProcess.copyFolders = false;
                importProcess.copyToLib = true;
                // The comma-separated pattern text is passed as is, e.g. "*.kar, *.cdg, *.mp4".
                importProcess.fileExtLike = txtImportFileTypes.Text.Trim();
                importProcess.fileNamesLike = "";
                importProcess.copySameNameFiles = true;
                importProcess.duplicateFilter = true;
                importProcess.playerID = "";
                importProcess.playerParams = "";

                dialog.process = importProcess;
                dialog.Owner = this;
                dialog.ShowDialog();

                importProcess.SaveProcessLog();
                App.logWriter.WriteLog($"Imported {importProcess.nImportedFiles} files");

                // Success is judged by the files imported; a created folder entity does not count.
                importedCount = importProcess.nImportedFiles;
            }
            catch (Exception ex)
            {
                App.logWriter.WriteLog($"Error importing media : {ex.Message}");
            }

            // Succeeds only when at least one file was imported; an import source that holds no
            // matching files is reported as a failure.
            return importedCount > 0;
        }

        public bool VerifyLibraryEntry()
        {
            if (String.IsNullOrWhiteSpace(txtLibraryName.Text))
            {
                return false;
            }
            if (String.IsNullOrWhiteSpace(txtLibraryPath.Text))
            {
                return false;
            }
            // Next stays disabled until the chosen folder already exists, even though
            // CreateLibrary would create missing directories.
            if (!Directory.Exists(txtLibraryPath.Text))
            {
                return false;
            }
            return true;
        }

        public bool VisualVerifyLibrary()
        {
            if (!Directory.Exists(txtLibraryPath.Text))
            {
                lastError = "The library create path does not exists!";
                return false;
            }

            // Refuses a folder that already holds library.db, and the message points the user to
            // closing the wizard and adding the existing library instead.
            string libDBPath = Path.Combine(txtLibraryPath.Text, "library.db");
            if (File.Exists(libDBPath))
            {
                lastError = "The library path already have library file [library.db]\nChange the path or Close the Wizard add the existing Library!";
                return false;
            }
            return true;
        }

        /// <summary>
        /// Builds the folder layout, fills newLibrary with its name and database path, and
        /// registers it through App.libraries.Create; any exception is logged and leaves the result
        /// false.
        /// </summary>
        public bool CreateLibrary()
        {
            libraryCreated = false;
            try
            {
                libraryName = txtLibraryName.Text.Trim();
                libraryPath = txtLibraryPath.Text.Trim();

                // Library/MyLibrary
                // Library/MyLibrary/Images
                // Library/Mylibrary/Files
                string libDirPath = libraryPath;
                string imagePath = Path.Combine(libDirPath, "Images");
                string mediaPath = Path.Combine(libDirPath, "Files");

                // Each directory is created only when missing, so existing Images or Files folders
                // are reused as they are.
                if (!Directory.Exists(libDirPath)) Directory.CreateDirectory(libDirPath);
                if (!Directory.Exists(imagePath)) Directory.CreateDirectory(imagePath);
                if (!Directory.Exists(mediaPath)) Directory.CreateDirectory(mediaPath);

                newLibrary.Name = libraryName;
                newLibrary.IsIncluded = true;
                newLibrary.FullPath = Path.Combine(libDirPath, "library.db");
                libraryCreated = App.libraries.Create(newLibrary);
                // A created library becomes the application's current library right after Create,
                // before any folder or import runs.
                if (libraryCreated)
                {
                    // The new library becomes the application's current library before any folder
                    // creation or import runs.
                    App.mediaLibrary = newLibrary.mediaLibrary;
                    App.selectedLibrary = newLibrary;
                }
            }
            catch (Exception ex)
            {
                App.logWriter.LogException("Failed to create library : {0} in path {1}".FormatWith(libraryName, libraryPath), ex);
            }

            return libraryCreated;
        }

        public bool CreateLibraryFolder()
        {
            // The library's mediaLibrary has to be set, which happens after a successful Create;
            // when the condition fails newFolderKey keeps its earlier value and the result depends
            // on that.
            if (newLibrary.mediaLibrary != null && !txtLibraryNewFolder.Text.IsEmpty())
            {
                MediaEntityVM mv = new MediaEntityVM();
                mv.entityType = MediaLibrary.ENTITY_TYPE_FOLDER;
                mv.mediaName = txtLibraryNewFolder.Text.Trim();
                newFolderKey = mv.Create();
            }
            return (newFolderKey > 0);
        }

        public void PopulateLibraryPaths()
        {
            txtLibraryMainPath.Text = txtLibraryPath.Text.Trim();
            // These paths mirror the ones CreateLibrary builds, so the user sees the exact layout
            // that will be created.
            txtLibraryDBPath.Text = Path.Combine(txtLibraryMainPath.Text, "library.db");
            txtLibraryImagesPath.Text = Path.Combine(txtLibraryMainPath.Text, @"Images");
            txtLibraryFilesPath.Text = Path.Combine(txtLibraryMainPath.Text, @"Files");
        }

        public bool VerifyServerEntry()
        {
            if (String.IsNullOrWhiteSpace(cbServerIP.Text))
            {
                return false;
            }
            if (String.IsNullOrWhiteSpace(txtServerPort.Text))
            {
                return false;
            }
            // Rejects a port whose converted value is zero or negative.
            if (txtServerPort.Text.To<int>() <= 0) return false;

            return true;
        }

        public void VerifyServerChanged()
        {
            if (WebServerTested)
            {
                // An earlier success stays valid only while both the trimmed IP and the trimmed
                // port equal the tested ones; changing either forces a new test.
                WebServerTested =
                    (cbServerIP.Text.Trim() == serverIP) &&
                    (txtServerPort.Text.Trim() == serverPort);
            }

            if (!WebServerTested)
            {
                InitTestServer();
                StartTestServer();
            }
        }

        public void InitTestServer()
        {
            WebServerTested = false;
            serverIP = cbServerIP.Text.Trim();
            serverPort = txtServerPort.Text.Trim();
            txtServerFullAddress.Text = "http://" + serverIP;
            if (serverPort != "80")
                txtServerFullAddress.Text += ":" + serverPort;

            prServerWaiting.IsActive = true;
            lblServerWaiting.Content = "Server Waiting ...";
            btnNext.IsEnabled = false;

            // Any running listener is stopped so that its prefix can be replaced by the new
            // address.
            if (listener != null && listener.IsListening) listener.Stop();
        }

        public void TestServerSuccess()
        {
            WebServerTested = true;
            lblServerWaiting.Content = "Success";
            btnNext.IsEnabled = true;
            prServerWaiting.IsActive = false;

            // The listener is stopped after the first request, so each test serves exactly one
            // page.
            if (listener != null && listener.IsListening) listener.Stop();
        }

        public async void StartTestServer()
        {
            string errMessage = string.Empty;
            try
            {
                InitTestServer();
                listener.Prefixes.Clear();
                listener.Prefixes.Add("http://{0}:{1}/".FormatWith(cbServerIP.Text, txtServerPort.Text));
                listener.Start();
                // Only one context is requested, and the callback does not request another, so one
                // browser hit completes the test.
                listener.BeginGetContext(ListenerCallback, listener);
            }
            catch (Exception ex)
            {
                // A new instance is put in place so that the next attempt starts from an unused
                // listener.
                listener = new HttpListener();
                errMessage = ex.Message;
            }

            if (!errMessage.IsEmpty())
            {
                lblServerWaiting.Content = "Failed";
                await DialogManager.ShowMessageAsync(this, "Server Start Error", errMessage);
            }
        }

        /// <summary>
        /// Runs off the UI thread; the listener comes back through AsyncState rather than the
        /// instance field.
        /// </summary>
        public static void ListenerCallback(IAsyncResult result)
        {
            try
            {
                HttpListener listener = (HttpListener)result.AsyncState;
                // Call EndGetContext to complete the asynchronous operation.
                HttpListenerContext context = listener.EndGetContext(result);
                HttpListenerResponse response = context.Response;

                // Construct a response. 
                response.ContentType = "text/html";
                string responseDoc = $"<HTML><BODY><b>Welcome to KaraokeShell</b><br/>Your server is responding, you can go to the next wizard page now!</BODY></HTML>";
                byte[] buffer = Encoding.UTF8.GetBytes(responseDoc);

                // Get a response stream and write the response to it.
                response.ContentLength64 = buffer.Length;
                Stream stream = response.OutputStream;
                stream.Write(buffer, 0, buffer.Length);
                stream.Close();

                // Server request success
                myself.Dispatcher.BeginInvoke(new Action(() => { myself.TestServerSuccess(); }));
            }
            catch (Exception ex)
            {
                App.logWriter.LogException("HTTP Request process error!", ex);
            }
        }

        public void WriteServerAddress()
        {
            // The trimmed values update the in-memory config as well as the stored Common
            // settings.
            App.config.listenAddress = cbServerIP.Text.Trim();
            App.config.listenPort = txtServerPort.Text.Trim();
            App.config.SetConfig("/Configuration/Common/ListenAddress", App.config.listenAddress, true);
            App.config.SetConfig("/Configuration/Common/PortNumber", App.config.listenPort, true);
        }
    }
}
