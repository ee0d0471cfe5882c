/*
 * Code-behind for the main library editor window. The constructor connects shared App state
 * (process ID, log box, main window, editor reference) to this window and builds and loads the
 * view model. It then hands this window to the tree and list child controls. Most menu handlers
 * follow one pattern: show the MahApps overlay, open a modal dialog owned by this window, and hide
 * the overlay in a finally block. Theme, accent, window bounds and the tree column width are
 * restored on Loaded and written back on Closing. Public fields hold selection, copy/paste, search
 * and drag state that the child controls, which receive this window through InitControl, can read
 * and change; IsPastePossible checks that state.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using MahApps.Metro;
using Microsoft.Win32;
using XmlConfigEdit;
using System.Windows.Controls.Primitives;



namespace KaraokeShell
{
    /// <summary>
    /// Interaction logic for LibraryTree.xaml
    /// </summary>
    public partial class LibraryTree : MetroWindow
    {
        /// <summary>
        /// Becomes the window's DataContext. It is created and loaded before InitializeComponent so
        /// XAML bindings resolve against populated settings from the start.
        /// </summary>
        public LibraryTreeVM     libraryTreeVM  { get; set; }
        public MediaEntityVM     selectedEntity { get; set; }
        /// <summary>
        /// Created when the field is initialised, so it exists before the constructor body runs,
        /// unlike libraryTreeVM.
        /// </summary>
        public MediaEntitiesVM   mediaListVM    = new MediaEntitiesVM();
        public string            treeType       = "";
        
        public TreeViewItem      selectedTreeNode;
        public MediaEntityVM[]   copiedEntities;
        public NodeData          selectedNodeData;
        public int               selectedLibraryKey;
        public TreeViewItem      searchNode;
        public int               lastSearchPos;
        /// <summary>
        /// Holds -1 until a drag records its starting node key.
        /// </summary>
        public long              dragStartNodeKey = -1;
        /// <summary>
        /// Holds -1 until a search has positioned itself on a node.
        /// </summary>
        public int               searchNodeIndex  = -1;
        public string            searchKeyword    = "";

        /// <summary>
        /// Compared with "ENTITY" in IsPastePossible; while it holds any other value, pasting needs
        /// a folder target.
        /// </summary>
        public string copiedElement = "";
        public Point  startPoint    = new Point();
        public bool   IsDragging    = false;

        /// <summary>
        /// Together with selectedNodeData, this decides paste eligibility: both must be set, refer
        /// to different entities, and share a library key.
        /// </summary>
        public NodeData copiedNodeData;
        public NodeData pasteNodeData;

        public SearchVM  searchViewModel = new SearchVM();

        #region "Initializers"
        /// <summary>
        /// The order of steps matters. The view model must exist before it becomes the DataContext,
        /// and InitializeComponent must run before mediaList, libraryTree and txtLog are touched,
        /// because it creates those named elements. Any exception is reduced to its message in the
        /// log, so the window can still open partly initialised.
        /// </summary>
        public LibraryTree()
        {
            try
            {
                App.logWriter.SetProcessID("");
                // Receives this window before any view model or control exists, so whatever it
                // does cannot rely on those members yet.
                App.LoadObjects(this);
                this.libraryTreeVM = new LibraryTreeVM();
                this.libraryTreeVM.LoadConfigurations();
                this.DataContext = this.libraryTreeVM; 
                InitializeComponent();
                mediaList.InitControl(this);
                libraryTree.InitControl(this);                     
                App.logWriter.logBox = this.txtLog;
                // Making this window the application's MainWindow lets code reached through
                // Application.Current find it, alongside the App.libraryEditor reference set next.
                Application.Current.MainWindow = this;
                App.libraryEditor = this;
                App.WriteLog(string.Format("Envrionment Path : {0}", App.config.envPath));
                // This call sits inside the constructor's try block, so a missing Templates folder
                // is logged there instead of stopping construction.
                PopulateMenuTemplateEditor();
            }
            catch (Exception er)
            {
                App.logWriter.WriteLog(string.Format("Library Editor init error : {0}", er.Message));
            }
        }
        #endregion

        #region "Functions & Utilities"
        /// <summary>
        /// ShowOverlayAsync is not awaited, and ShowDialog blocks until the wait dialog closes. The
        /// overlay therefore covers the whole job, and the finally block removes it even if
        /// building or showing the dialog throws. The job object only carries parentKey; running it
        /// is left to DialogWait.
        /// </summary>
        public void ResetFolderCount(long parentKey)
        {
            try
            {
                this.ShowOverlayAsync();
                DialogWait dialog = new DialogWait(App.GetResource("MENU_LIBRARY_RESET_FOLDER_COUNTS"), App.GetResource("MESSAGE_CHECKING"));
                dialog.process = new ProcessResetFolderCount()
                {
                    parentKey = parentKey
                };
                dialog.Owner = this;
                dialog.ShowDialog();
            }
            catch (Exception er)
            {
                App.logWriter.LogException("Reset folder count error.", er);
            }
            finally
            {
                this.HideOverlayAsync();
            }
        }

        /// <summary>
        /// Same overlay and wait-dialog pattern as ResetFolderCount, but the dialog receives a
        /// transliteration job for the subtree under parentKey.
        /// </summary>
        public void TransliterateNames(long parentKey )
        {
            try
            {
                this.ShowOverlayAsync();
                DialogWait dialog = new DialogWait(App.GetResource("MENU_LIBRARY_TRANSLITERATE"), App.GetResource("MESSAGE_UPDATING"));
                dialog.process = new ProcessTransliterate()
                {
                    parentKey = parentKey                   
                };
                dialog.Owner = this;
                dialog.ShowDialog();
            }
            catch (Exception er)
            {
                App.logWriter.LogException("Transliterate error.", er);
            }
            finally
            {
                this.HideOverlayAsync();
            }
        }

        /// <summary>
        /// Same overlay and wait-dialog pattern as ResetFolderCount, with a library path update job
        /// scoped by parentKey.
        /// </summary>
        public void UpdateLibraryPath(long parentKey)
        {
            try
            {
                this.ShowOverlayAsync();
                DialogWait dialog = new DialogWait(App.GetResource("MENU_LIBRARY_UPDATE_PATH"), App.GetResource("MESSAGE_UPDATING"));
                dialog.process = new ProcessLibraryPathUpdate()
                {
                    parentKey = parentKey
                };
                dialog.Owner = this;
                dialog.ShowDialog();
            }
            catch (Exception er)
            {
                App.logWriter.LogException("Update library path error.", er);
            }
            finally
            {
                this.HideOverlayAsync();
            }
        }
        #endregion

        #region "Menu Items"

        #region "Menu: View"

            private void MenuFontEnlarge_Click(object sender, RoutedEventArgs e)
            {
                // Both font handlers step by 2, so one enlarge followed by one decrease returns to
                // the starting size. No limit is applied in this code.
                this.libraryTreeVM.TreeTextSize += 2;
            }

            private void MenuFontDecrease_Click(object sender, RoutedEventArgs e)
            {
                this.libraryTreeVM.TreeTextSize -= 2;
            }

            private void MenuImageEnlarge_Click(object sender, RoutedEventArgs e)
            {
                this.libraryTreeVM.TreeImageSize += 2;
            }

            private void MenuImageDecrease_Click(object sender, RoutedEventArgs e)
            {
                this.libraryTreeVM.TreeImageSize -= 2;
            }

            private void MenuFontChange_Click(object sender, RoutedEventArgs e)
            {
              // The font name is the clicked item's Header text, so each font menu header in the
              // XAML must be a family name that FontFamily can resolve.
              this.libraryTreeVM.TreeFontFamily = new FontFamily((sender as MenuItem).Header.ToString());
            }

            private void menuTheme_Light_Click(object sender, RoutedEventArgs e)
            {
                // DetectAppStyle returns a pair of base theme and accent; passing Item2 keeps the
                // current accent while only the base theme changes.
                var theme = ThemeManager.DetectAppStyle(Application.Current);
                var appTheme = ThemeManager.GetAppTheme("BaseLight");
                ThemeManager.ChangeAppStyle(Application.Current, theme.Item2, appTheme);
            }

            private void menuTheme_Dark_Click(object sender, RoutedEventArgs e)
            {
                // Mirror of the light handler: the accent is kept and only the base theme is
                // switched.
                var theme = ThemeManager.DetectAppStyle(Application.Current);
                var appTheme = ThemeManager.GetAppTheme("BaseDark");
                ThemeManager.ChangeAppStyle(Application.Current, theme.Item2, appTheme);
            }
        #endregion

        #region "Menu: LOG"
            private void MenuLogFileBackup_Click(object sender, RoutedEventArgs e)
            {
                try
                {
                    string     backupFile = App.logWriter.logFile;
                    // The backup sits next to the log under the same base name with the current
                    // date appended as yyyyMMdd and a .bak extension. For example, shell.log
                    // becomes shell_ plus eight digits plus .bak.
                    backupFile = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(backupFile), string.Format("{0}_{1}.bak", System.IO.Path.GetFileNameWithoutExtension(backupFile), DateTime.Now.ToString("yyyyMMdd")));
                    // File.Move throws when the target already exists, so a second backup on the
                    // same day fails, and the catch logs the message.
                    File.Move(App.logWriter.logFile, backupFile);
                    App.logWriter.WriteLog(string.Format("Log file backup as : {0}",backupFile));
                }
                catch (Exception er)
                {
                    App.logWriter.WriteLog(string.Format("Log file backup error, error : {0}", er.Message));
                }
                
            }

            private void MenuExit_Click(object sender, RoutedEventArgs e)
            {
                this.Close();
            }

            private void MenuLogViewTogggle_Click(object sender, RoutedEventArgs e)
            {
                if (this.rowLogView != null)
                {
                    // Toggles between a hidden row and a 100-pixel row. Any other non-zero height,
                    // however it was set, counts as visible, so the next click hides the row.
                    this.rowLogView.Height = this.rowLogView.Height.Value == 0 ? new GridLength(100) : new GridLength(0);
                }
            }

            private void MenuLogClear_Click(object sender, RoutedEventArgs e)
            {
                // Only the on-screen text box is cleared; the log file on disk is untouched.
                txtLog.Text = "";
            }

            public void MenuLogFile_Click(object sender, RoutedEventArgs e)
            {
                try
                {
                    Process proc = new Process();
                    // Shell execution opens the log with whatever application is associated with
                    // its extension, instead of running it as a program.
                    proc.StartInfo.UseShellExecute = true;
                    proc.StartInfo.FileName = App.logWriter.logFile;
                    proc.Start();
                }
                catch (Exception er)
                {
                    App.logWriter.WriteLog(string.Format("Error executing log file : {0}, error : {1}", App.logWriter.logFile, er.Message));
                }
            }
        #endregion

        #region "Menu: Tools"
            private void MenuPlayersEditor_Click(object sender, RoutedEventArgs e)
            {
                try
                {
                    // Unlike the library jobs, the tool dialogs have no catch block. An exception
                    // still hides the overlay through finally, but then propagates out of the
                    // click handler.
                    this.ShowOverlayAsync();
                    DialogPlayer playerDialog = new DialogPlayer();
                    playerDialog.Owner = this;
                    playerDialog.ShowDialog();
                }
                finally
                {
                    this.HideOverlayAsync();
                }
            }

            private void MenuScrapers_Click(object sender, RoutedEventArgs e)
            {
                try
                {
                    this.ShowOverlayAsync();
                    // The scrape output folder is built by plain concatenation, so envPathTemp
                    // must already end with a path separator.
                    DialogScraperTest scraperTest = new DialogScraperTest(App.config.scrapersPath, App.config.envPathTemp + @"Scraped\");
                    scraperTest.Owner = this;
                    scraperTest.ShowDialog();
                }
                finally
                {
                    this.HideOverlayAsync();
                }
            }

            private void MenuLyrics_Click(object sender, RoutedEventArgs e)
            {
                try
                {
                    this.ShowOverlayAsync();
                    DialogLyricDownloaders downloaders = new DialogLyricDownloaders();
                    downloaders.Owner = this;
                    downloaders.ShowDialog();
                }
                finally
                {
                    this.HideOverlayAsync();
                }
            }
        #endregion

        #region "Menu: Transliterations"
            private void MenuTransliterateTable_Click(object sender, RoutedEventArgs e)
            {
                this.ShowOverlayAsync();

                try
                {                
                    DialogTransliterate xliterateDialog = new DialogTransliterate();                
                    xliterateDialog.Owner = this;
                    xliterateDialog.ShowDialog();
                }
                finally
                {
                    this.HideOverlayAsync();
                }
            }
        #endregion

        #region "Menu: Configuration"
            private void MenuEditConfig_Click(object sender, RoutedEventArgs e)
            {
                XmlConfigEdit.MainWindow configWindow = new XmlConfigEdit.MainWindow();
                // The asterisk is passed as the root node argument, the same value the template
                // editor handler uses.
                configWindow.BuildConfigWindow(App.config.configFile, "*");
                configWindow.Owner = this;
                configWindow.ShowDialog();
                // The configuration is reloaded each time the editor closes, whether or not
                // anything was saved, so settings edited there take effect without a restart.
                App.config.ReLoadConfig();
            }

            private void CallXmlEditor(string configPath, string rootNode)
            {
                try
                {                    
                }
                catch (Exception er)
                {
                
                    App.logWriter.WriteLog(string.Format("Error executing : {0}", er.Message));
                }
            }

        #endregion

        #region "Menu: Template Editor"

            private void menuTemplateEditor_SubmenuOpened(object sender, RoutedEventArgs e)
            {
                // Check marks are recomputed each time the submenu opens. An entry is checked when
                // its Name, which is the template folder name, equals the configured
                // templateFolder.
                foreach (MenuItem menuItem in menuTemplateEditor.Items)
                {
                    menuItem.IsChecked = menuItem.Name == App.config.templateFolder;
                }
            }

            private void PopulateMenuTemplateEditor()
            {
                // Each subfolder of Templates under the environment path is a candidate. Only
                // folders containing template.xml get a menu entry, and a failure on one folder is
                // logged without stopping the loop.
                string[] templates = Directory.GetDirectories(Path.Combine(App.config.envPath, "Templates"));
                foreach (string template in templates)
                {
                    try
                    {
                        if (File.Exists(string.Format("{0}\\{1}", template, "template.xml")) == false)
                        {
                            continue;
                        }
                        // The folder name becomes MenuItem.Name, which WPF restricts to valid
                        // identifiers; a folder name with spaces, dots or leading digits throws, and the
                        // catch skips only that template.
                        string templateName   = System.IO.Path.GetFileName(template);
                        MenuItem templateMenuItem = new MenuItem() { Name   = templateName,
                                                                     Header = templateName,
                                                                     Tag    = template};
                        this.menuTemplateEditor.Items.Add(templateMenuItem);
                        // The browse, admin, default and images entries carry the bare folder name
                        // in Tag, which the handlers pass on as the template identifier.
                        MenuItem menuItem  = new MenuItem() { Header = App.GetResource("MENU_REMOTE_BROWSE"), Tag = templateName };
                        menuItem.Click    += MenuTemplateBrowse_Click;
                        templateMenuItem.Items.Add(menuItem);
                        menuItem           = new MenuItem() { Header = App.GetResource("MENU_REMOTE_ADMIN")  , Tag = templateName };
                        menuItem.Click    += MenuTemplateAdmin_Click;
                        templateMenuItem.Items.Add(menuItem); 
                        menuItem           = new MenuItem() { Header = App.GetResource("MENU_REMOTE_DEFAULT"), Tag = templateName };                        
                        menuItem.Click    += MenuTemplateConfigSetDefault_Click;
                        templateMenuItem.Items.Add(menuItem);
                        menuItem           = new MenuItem() { Header = App.GetResource("MENU_REMOTE_IMAGES") , Tag = templateName };                     
                        menuItem.Click    += MenuTemplateConfigEditImage_Click;
                        templateMenuItem.Items.Add(menuItem);
                        // Unlike its siblings, this entry's Tag holds the full folder path,
                        // because MenuTemplateConfig_Click joins it with the XML file name to open
                        // the file.
                        menuItem           = new MenuItem() { Header = App.GetResource("MENU_REMOTE_TEMPLATE"), Tag = template };                       
                        menuItem.Click    += MenuTemplateConfig_Click;
                        templateMenuItem.Items.Add(menuItem);
                    }
                    catch (Exception er)
                    {
                        App.logWriter.LogException("Load template editor menu failed!", er);
                    }
                }
            }

            private void MenuTemplateConfig_Click(object sender, RoutedEventArgs e)
            {
                MenuItem menu = sender as MenuItem;
                // Each template handler checks for a missing Tag first, marks the event handled
                // and does nothing else.
                if (menu.Tag == null)
                {
                    e.Handled = true;
                    return;
                }
                XmlConfigEdit.MainWindow configWindow = new XmlConfigEdit.MainWindow();
                configWindow.BuildConfigWindow(System.IO.Path.Combine(menu.Tag.ToString(), "Template.xml"), "*");
                configWindow.Owner = this;
                configWindow.ShowDialog();
            }

            private void MenuTemplateBrowse_Click(object sender, RoutedEventArgs e)
            {
                MenuItem       menu = sender as MenuItem;
                if (menu.Tag == null)
                {
                    e.Handled = true;
                    return;
                }

                // The template name goes into the query string with action HOME, and the URL built
                // by the configuration is opened through the shell.
                string localURL   = App.config.BuildURL(string.Format("action=HOME&template={0}", menu.Tag.ToString()));
                MediaHandler.ShellExec(localURL);
            }

            private void MenuTemplateAdmin_Click(object sender, RoutedEventArgs e)
            {
                MenuItem       menu = sender as MenuItem;
                if (menu.Tag == null)
                {
                    e.Handled = true;
                    return;
                }

                // Same as browse, but with the admin action in the query string.
                string adminURL = App.config.BuildURL(string.Format("action=admin&template={0}", menu.Tag.ToString()));
                MediaHandler.ShellExec(adminURL);
            }

            private void MenuTemplateConfigSetDefault_Click(object sender, RoutedEventArgs e)
            {
                MenuItem       menu = sender as MenuItem;
                if (menu.Tag == null)
                {
                    e.Handled = true;
                    return;
                }
                // The default template is selected before merging, so the merge runs against the
                // newly chosen template.
                App.config.SelectDefaultTemplate(menu.Tag.ToString());
                App.config.MergeTemplateConfig();
            }

            private void MenuTemplateConfigEditImage_Click(object sender, RoutedEventArgs e)
            {
                MenuItem       menu = sender as MenuItem;
                if (menu.Tag == null)
                {
                    e.Handled = true;
                    return;
                }
                this.ShowOverlayAsync();

                try
                {
                    DialogDefaultImages defImages = new DialogDefaultImages();
                    // The dialog is shown only when Init reports success for this template. The
                    // overlay is removed by finally in both cases.
                    if (defImages.Init(menu.Tag.ToString()))
                    {
                        defImages.Owner = this;
                        defImages.ShowDialog();
                    }
                }
                finally
                {
                    this.HideOverlayAsync();
                }
            }

        #endregion

        #region "Menu: Help"
            private void menuAbout_Click(object sender, RoutedEventArgs e)
            {
                this.ShowOverlayAsync();

                try
                {                    
                    DialogAbout aboutDialog = new DialogAbout(this);
                    aboutDialog.Owner = this;
                    aboutDialog.ShowDialog();
                }
                finally
                {
                    this.HideOverlayAsync();
                }
            }

            private void menuOnlineHelp_Click(object sender, RoutedEventArgs e)
            {
                MediaHandler.ShellExec("http://www.telvevex.example/products/karaoke-shell/");
            }

            private void menuOnlineUpgrade_Click(object sender, RoutedEventArgs e)
            {
                MediaHandler.ShellExec("http://www.telvevex.example/2015/12/12/karaokeshell-upgrade/");
            }

            private async void menuUpdateLicense_Click(object sender, RoutedEventArgs e)
            {
                // A null, empty or whitespace reply skips everything. Otherwise the trimmed text
                // goes first to TulhuurShalgah, and only when that returns true is it passed to
                // ShineTulhuur. Each failure shows its own message and stops, so the success
                // message appears only after both checks pass.
                var key = await this.ShowInputAsync("Update License", "Enter license details in box below (using Ctrl+V)");

                if (!String.IsNullOrWhiteSpace(key))
                {
                    Tulhuur tulhuur = new Tulhuur();
                    if (!tulhuur.TulhuurShalgah(key.Trim()))
                    {
                        await this.ShowMessageAsync("License Error", "Entered lincense is invalid, Make sure you copy and paste complete license line!");
                        return;
                    }
                    if (!App.configLibrary.ShineTulhuur(key.Trim()))
                    {
                        await this.ShowMessageAsync("License Update Error", "License update error, Please run Database Concurency check first!");
                        return;
                    }
                    await this.ShowMessageAsync("License Updated", "License updated, Please restart Karaoke Shell!");
                }
            }

            private async void menuCheckUpdate_Click(object sender, RoutedEventArgs e)
            {
                
                ProdUpdate prodUpdate = new ProdUpdate();
                prodUpdate.CheckUpdate();                
            }

            
        #endregion

        #endregion

        private void wndLibraryEditor_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The base theme and accent names are saved under the LibraryEditor paths that Loaded
            // reads back, where BaseDark and Steel are the defaults.
            this.libraryTreeVM.SaveConfigurations();
            var accentTheme = ThemeManager.DetectAppStyle(Application.Current);
            App.config.SetConfig("//LibraryEditor/BaseTheme",   accentTheme.Item1.Name, true);
            App.config.SetConfig("//LibraryEditor/AccentColor", accentTheme.Item2.Name, true);            

            App.config.SaveSetting(this.Name, "State", this.WindowState.ToString());
            // Position and size are stored only in the Normal state, so closing while maximized or
            // minimized keeps the last normal bounds for the next start.
            if (this.WindowState == System.Windows.WindowState.Normal)
            {
                App.config.SaveSetting(this.Name, "Top" , this.Top.ToString());
                App.config.SaveSetting(this.Name, "Left", this.Left.ToString());
                App.config.SaveSetting(this.Name, "Width", this.Width.ToString());
                App.config.SaveSetting(this.Name, "Height", this.Height.ToString());
            }
            // The tree column width is saved from its rendered ActualWidth, and Loaded restores it
            // as the column Width.
            App.config.SaveSetting(this.Name, "MediaTree", this.clmColumnTree.ActualWidth.ToString());
            mediaList.SaveSettings();
            // Closing this window ends the whole application, so any other open windows close with
            // it.
            Application.Current.Shutdown();
        }

        private async void wndLibraryEditor_Loaded(object sender, RoutedEventArgs e)
        {
            // The current ActualWidth, formatted as text, serves as the default when no width has
            // been saved. Convert.ToSingle then parses whichever string comes back.
            this.clmColumnTree.Width = new GridLength(Convert.ToSingle(App.config.GetSetting(this.Name, "MediaTree", this.clmColumnTree.ActualWidth.ToString())));

            var theme = App.config.GetConfig("//LibraryEditor/BaseTheme", "BaseDark");
            var accentColor = App.config.GetConfig("//LibraryEditor/AccentColor", "Steel");
            var appTheme = ThemeManager.GetAppTheme(theme);
            var accent = ThemeManager.GetAccent(accentColor);
            // The theme and accent are applied before the empty-library message, so that message
            // appears in the restored style.
            ThemeManager.ChangeAppStyle(Application.Current, accent, appTheme);

            if (App.isStartedWithEmptyLibrary == true)
            {
                await this.ShowMessageAsync("Oops...", "Your library is empty! Lets add some media before we start the party!");
            }
        }

        private void rbMenuExit_Click(object sender, RoutedEventArgs e)
        {
            // This ends the application directly, without first calling this window's Close.
            Application.Current.Shutdown();
        }

        private void rbMenuReloadConfig_Click(object sender, RoutedEventArgs e)
        {
            App.config.ReLoadConfig();
        }
      
        private void txtLog_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Scrolling to the end on every text change keeps the newest log line in view as
            // WriteLog appends to the box.
            txtLog.ScrollToEnd();
        }

        /// <summary>
        /// Paste is possible only when something was copied and a node is selected. The selected
        /// node must be a library or folder, must not be the copied entity itself, and must share
        /// its library key. Beyond that, either the target is a folder or the copied element is
        /// "ENTITY". Example: copied key 5 in library 1 and selected folder key 9 in library 1
        /// gives true if targetIsFolder is true, and also if copiedElement is "ENTITY". Selecting
        /// key 5 itself, or any node in library 2, gives false.
        /// </summary>
        public bool IsPastePossible(bool targetIsFolder)
        {
            bool result = false;
            if (this.copiedNodeData != null && this.selectedNodeData != null && this.copiedNodeData.EntityKey != this.selectedNodeData.EntityKey && this.copiedNodeData.LibraryKey == this.selectedNodeData.LibraryKey && (this.selectedNodeData.NodeType == EntityType.Library || this.selectedNodeData.NodeType == EntityType.Folder))
            {
                if (targetIsFolder || this.copiedElement == "ENTITY")
                {
                    result = true;
                }
            }
            return result;
        }
        }
}
