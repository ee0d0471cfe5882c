/*
 * Checks a version file on the update server and, if its version is newer, offers to download the
 * setup into the temp folder. It then shows a progress window and can launch that setup and shut
 * the application down. CheckUpdate drives the flow. The WebClient events update the progress bar
 * and the completion label. The Update button, enabled only after a successful download, starts
 * the setup. Closing the window only hides it, so the instance keeps its WebClient and downloaded
 * state.
 */
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using System;
using System.Reflection;
using System.Windows;

namespace KaraokeShell
{
    public partial class ProdUpdate : MetroWindow
    {
        public string ProductName = string.Empty;
        public string CurrentVersion = string.Empty;
        public string VersionURL = string.Empty;
        public string SetupURL = string.Empty;
        /// <summary>
        /// Fixed name in the user's temp folder; any earlier copy is deleted before a new download
        /// starts.
        /// </summary>
        public string updateFilePath = string.Empty;
        public bool prodUpdated = false;
        public string ErrorMsg = string.Empty;
        System.Net.WebClient client = new System.Net.WebClient();
        public string productUpdateMessage = "There is new version [{0}] released, do you want to update?";
        public string productUpdateTitle = "Product Update";

        /// <summary>
        /// Set from the total size reported by progress events; the Update button treats 0 as no
        /// download having happened.
        /// </summary>
        private long fileSize = 0;

        public ProdUpdate()
        {
            InitializeComponent();

            this.ProductName = "Karaoke Shell";
            this.VersionURL = "http://www.updates.example/products/ks/karaokeshell.version.xml";
            this.SetupURL = "http://www.updates.example/products/ks/ks_setup.exe";
            this.updateFilePath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "ks_setup.exe");
            // The running assembly's version, compared against the online one in CheckUpdate.
            this.CurrentVersion =  Assembly.GetExecutingAssembly().GetName().Version.ToString();
            productUpdateTitle = string.Format("Product Update : {0}", this.ProductName);
            this.Title = productUpdateTitle;
        }

        public async void CheckUpdate()
        {
            try
            {
                // Read the awnser
                System.Xml.Linq.XDocument srcTree = System.Xml.Linq.XDocument.Load(this.client.OpenRead(VersionURL));
                // Parse the Version
                System.Version installedVersion = new System.Version(this.CurrentVersion);
                System.Version onlineVersion = new System.Version(srcTree.Root.Element("version").Value);

                prodUpdated = onlineVersion > installedVersion;

                if (prodUpdated)
                {
                    MessageDialogResult result = await DialogManager.ShowMessageAsync(App.libraryEditor, this.productUpdateTitle, string.Format(this.productUpdateMessage, onlineVersion.ToString()), MessageDialogStyle.AffirmativeAndNegative);
                    switch (result)
                    {
                        case MessageDialogResult.Affirmative:
                            if (System.IO.File.Exists(updateFilePath))
                                System.IO.File.Delete(updateFilePath);

                            // Handlers are attached only after the user agrees, and the download
                            // then runs in the background while the window is shown.
                            client.DownloadProgressChanged += client_DownloadProgressChanged;
                            client.DownloadFileCompleted += client_DownloadFileCompleted;
                            fileSize = 0;
                            client.DownloadFileAsync(new Uri(SetupURL), updateFilePath);
                            this.Show();
                            break;
                    }
                }
                else
                {
                    await DialogManager.ShowMessageAsync(App.libraryEditor, this.productUpdateTitle, "There is no update yet!", MessageDialogStyle.Affirmative);
                }
            }
            catch (Exception ex)
            {
                App.logWriter.LogException("Update check error", ex);
            }
        }

        void client_DownloadProgressChanged(object sender, System.Net.DownloadProgressChangedEventArgs e)
        {
            double bytesIn, totalBytes;
            bytesIn = e.BytesReceived;
            totalBytes = e.TotalBytesToReceive;
            // Example: 512 of 2048 bytes gives 25, the value the progress bar receives.
            double progress = (bytesIn / totalBytes) * 100;
            this.fileSize = (long)totalBytes;

            // The bar is set through the Dispatcher so the UI element is touched only on its own
            // thread.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                this.pbDownloadStatus.Value = progress;
            }), null);
        }

        void client_DownloadFileCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // Failure covers both an error and a cancellation of the download.
                bool failed = e.Error != null || e.Cancelled;
                this.lblProgress.Content = failed ? "Download Failed!" : "Download Completed!";
                // Enable the Update button only for a completed download
                btnUpdate.IsEnabled = !failed;

                this.Activate();
            }), null);
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private async void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            // The file must exist and a size must have been reported, which rules out a missing or
            // never-started download.
            if (!System.IO.File.Exists(this.updateFilePath) || this.fileSize == 0)
            {
                await DialogManager.ShowMessageAsync(App.libraryEditor, this.productUpdateTitle, "Downloaded update file not found!", MessageDialogStyle.Affirmative);
                this.Close();
                return;
            }

            MessageDialogResult dres = await DialogManager.ShowMessageAsync(App.libraryEditor, this.productUpdateTitle, "The current application will be closed and start the new downloaded update setup, Continue?", MessageDialogStyle.AffirmativeAndNegative);
            switch (dres)
            {
                case MessageDialogResult.Affirmative:
                    // Hide the Application
                    this.Hide();
                    // Start the setup file
                    try
                    {
                        // The setup gets the temp directory as its command-line argument.
                        System.Diagnostics.Process.Start(this.updateFilePath, System.IO.Path.GetDirectoryName(updateFilePath));
                    }
                    catch (Exception ex)
                    {
                        // The setup did not start (e.g. its elevation was declined): the application stays
                        App.logWriter.LogException("Update setup start error", ex);
                        this.Show();
                        break;
                    }
                    // Shutdown the current application after update initiate
                    Application.Current.Shutdown();
                    break;
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Closing is always turned into hiding, including from the Close calls in the handlers
            // above, so a later CheckUpdate can show the window again.
            e.Cancel = true;
            this.Hide();
        }
    }
}
