/*
 * Loads and holds the settings of a Windows desktop program that serves HTML pages over HTTP. It
 * reads config.xml into an XmlDocument, copies matching values from the chosen template's
 * template.xml over that document in memory, and fills public fields that the rest of the program
 * reads directly. The constructor first creates a system-wide named mutex so that a second copy
 * stops early, then calls ReLoadConfig, which runs LoadRunTimeConfig, LoadConfig and
 * LoadReleaseConfig in that order. Reads go through GetConfig, which writes any missing node and
 * its default back to config.xml. Writes go through SetConfig or WebConfigEdit, which save the
 * file but refresh only the run-time flags. The remaining helpers turn the program's pseudo-URLs
 * and relative names into file paths, expand include tags in template pages, and keep per-object
 * settings in the executable's .config file.
 */
namespace KaraokeShell
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Configuration;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Windows;
    using System.Net.Sockets;
    using System.Net;
    using System.Xml;
    using System.Security.AccessControl;
    using System.Security.Principal;



    /// <summary>
    /// Settings live in public fields that are assigned in place, so callers see new values only
    /// after a Load method or SetConfig runs again.
    /// </summary>
    public class Configuration : BindableClass
    {

        /// <summary>
        /// The executable's own .config file, opened in the constructor. Only SaveSetting and
        /// GetSetting use it, and it is separate from config.xml.
        /// </summary>
        private System.Configuration.Configuration appSetting;

        /// <summary>
        /// In-memory copy of config.xml. After MergeTemplateConfig it also holds values taken from
        /// template.xml, so any later save writes those values into config.xml as well.
        /// </summary>
        public XmlDocument configXml = new XmlDocument();
        /// <summary>
        /// Set to false when another instance already holds the mutex or when the constructor's
        /// loading throws. Every other field then keeps its initializer or a partly loaded value.
        /// </summary>
        public bool isConfigured = true;

        /// <summary>
        /// Multicore concurrency single run control MUTEX definition
        /// </summary>
        private Mutex moGlobalMutex = null;
        /// <summary>
        /// Filled through the out parameter of the Mutex constructor in SingleRun. It is true only
        /// when this process created the named mutex.
        /// </summary>
        public bool bFirstInstance;
        public string releaseVersion = string.Empty;
        /// <summary>
        /// After LoadConfig this is the executable folder with exactly one trailing backslash.
        /// Template, database and scraper paths are built onto it.
        /// </summary>
        public string envPath = "";
        public string exeFilePath = "";
        public string exePath = "";
        public string workingPath = "";
        public string envPathTemp = "";
        public string envPathLogs = "";
        public string logFile = "";
        public bool keepResultXML = false;
        public bool logHtmlRequest = false;
        public bool RunVersionFixes = true;

        public bool MaintenanceMode;

        /// <summary>
        /// LoadConfig replaces this with the configured address, or with the host's first IPv4
        /// address when that value is blank.
        /// </summary>
        public string listenAddress = "127.0.0.1";
        public string listenPort = "";
        public string configFile = "";

        public string dbFile = "";
        public bool isDebug = false;
        public bool logMessage = true;

        public string scrapersPath = "";
        public string theme = "";
        /// <summary>
        /// While this is false, every GetTemplateHeader call reads header.html again. The footer
        /// flag below works the same way for footer.html.
        /// </summary>
        public bool isHeaderRead = false;
        public bool isFooterRead = false;

        public string defaultEntityImage = "entity.jpg";
        public string defaultFolderImage = "folder.jpg";
        public string defaultBgImage = "bg.jpg";
        public string defaultParticipantName = "Guest";
        public string defaultParticipantImage = "participant.jpg";

        public string headerContent = "";
        public string footerContent = "";

        public string fileTypes = "";
        public int libraryImageWidth = 500;
        public int selectLimit = 25;
        public int searchLimit = 25;

        public int topPlayed = 20;
        public int recentPlayed = 20;
        public int newAdded = 20;
        public bool loadFavorite = false;

        public bool isCopyFiles = false;
        public bool queueAnounceAllowed = false;
        public bool queueRequestNameAllowed = false;
        public bool queueRequestPictureAllowed = false;
        public bool voteAllowed = false;
        public bool adminRemote = false;
        public bool advancedRemote = false;
        protected IList<string> folderTypes;

        public IList<string> FolderTypes
        {
            get { return folderTypes; }
            set { folderTypes = value; }
        }

        protected IList<string> mediaThemes;

        public IList<string> MediaThemes
        {
            get { return mediaThemes; }
            set { mediaThemes = value; }
        }

        public string templatePath = "";
        public string templateFolder = "Default";
        public string templateHomePage = "";
        public string templateFolderPage = "";
        public string templateSearchPage = "";
        public string templateTopPage = "";
        public string templateRecentPage = "";
        public string templateNewPage = "";
        public string templateFavoritiesPage = "";
        public string templateEntityPage = "";
        public string templateOrderPage = "";
        public string templatePlayingPage = "";
        public string templateQueuePage = "";
        public string templateVotePage = "";

        public string mediaPlayerPath = "";

        public Dictionary<string, MediaHandler> mediaHandlers = new Dictionary<string, MediaHandler>();
        public Dictionary<string, LyricDownloaders> lyricDownloaders = new Dictionary<string, LyricDownloaders>();
        public MediaHandler mediaHandlerDefault = new MediaHandler();

        /// <summary>
        /// Paths collected by MakeEntityImageFile. The finalizer deletes them.
        /// </summary>
        public IList<string> deleteFileList = new List<string>();

        /// <summary>
        /// Checked by LoadReleaseConfig. While it is empty, the release limits keep the values that
        /// method resets them to.
        /// </summary>
        public string tulhuur = string.Empty;
        /// <summary>
        /// LoadReleaseConfig overwrites this initializer with 5 before any key check, so after
        /// loading it is 5 unless a valid key supplies another value.
        /// </summary>
        public int queueSize = 3;
        public int queueAnounceDelay = 3;
        public int libraryCount = 1;
        public long libraryLimit = 5000;
        public string customerName = string.Empty;
        public int remoteCount = 1;

        public string serialKey = string.Empty;
        public string connectMessage = string.Empty;
        /// <summary>
        /// The setter calls OnPropertyChanged with the property name; plain fields here raise no
        /// notification. LoadRunTimeConfig assigns through this property.
        /// </summary>
        public string ConnectMessage
        {
            get { return connectMessage; }
            set { connectMessage = value; OnPropertyChanged("ConnectMessage"); }
        }


        public Configuration()
        {
            try
            {

                // Opens the .config file that belongs to this assembly's path, for use by
                // SaveSetting and GetSetting.
                appSetting = ConfigurationManager.OpenExeConfiguration(System.Reflection.Assembly.GetExecutingAssembly().Location);

                exeFilePath = Assembly.GetExecutingAssembly().Location;
                exePath = Path.GetDirectoryName(exeFilePath);
                workingPath = Directory.GetCurrentDirectory();


                // config.xml is looked up beside the executable, not in the current directory, so
                // a shortcut with another working folder still finds it.
                configFile = Path.Combine(exePath, "config.xml");

                // bFirstInstance is still false at this point, so this call to SingleRun always
                // tries to create the mutex.
                bFirstInstance = SingleRun();
                if (!bFirstInstance)
                {
                    isConfigured = false;
                    MessageBox.Show("Only one instance can run!", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    // Returning here skips the access rule and ReLoadConfig, so this instance
                    // never reads config.xml.
                    return;
                }

                // Give the local users group full control of the mutex.
                MutexSecurity mutexSecurity = new MutexSecurity();
                mutexSecurity.AddAccessRule(
                    new MutexAccessRule
                        (new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null),
                            MutexRights.FullControl, AccessControlType.Allow));
                // Applies the rule to the mutex this process has just created and owns.
                moGlobalMutex.SetAccessControl(mutexSecurity);

                // Runs only for the first instance. Any exception inside, such as a missing or
                // malformed config.xml, lands in the catch below.
                ReLoadConfig();

            }
            catch (Exception ex)
            {
                isConfigured = false;
                // The error is shown in a dialog rather than written to the log, so the user sees
                // it at start-up.
                MessageBox.Show(string.Format("Configuration file load error\r\n{0}", ex.Message), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }

        }

        /// <summary>
        /// Deletes every path that MakeEntityImageFile queued, at whatever point the runtime
        /// finalizes this object.
        /// </summary>
        ~Configuration()
        {
            for (int i = 0; i < deleteFileList.Count; i++)
            {
                File.Delete(deleteFileList[i]);
            }
        }

        public void ReLoadConfig()
        {
            // Load replaces the whole document. Edits made with SetConfig(..., false) that were
            // not saved are lost, and so are template values merged earlier; the loaders below
            // rebuild everything from the file.
            configXml.Load(configFile);
            // Run-time flags are read first. LoadConfig then sets paths and the template, and
            // LoadReleaseConfig applies the license limits last.
            LoadRunTimeConfig();
            LoadConfig();
            LoadReleaseConfig();
        }

        public void LoadConfig()
        {
            envPath = exePath;
            //Reduce program path to no ending backslash
            envPath = envPath.TrimEnd('\\');
            envPath += "\\";

            // Built from exePath, which is the same folder as envPath, so Logs, Temp and Scrapers
            // are sibling folders.
            envPathLogs = Path.Combine(exePath, @"Logs\");
            envPathTemp = Path.Combine(envPath, @"Temp\");
            scrapersPath = Path.Combine(envPath, @"Scrapers\");

            // CreateDirectory does nothing when the folder already exists, so these calls are safe
            // to repeat on every reload.
            Directory.CreateDirectory(envPathLogs);
            Directory.CreateDirectory(envPathTemp);
            Directory.CreateDirectory(scrapersPath);

            listenAddress = GetConfig("//Common/ListenAddress", "");
            listenPort = GetConfig("//Common/PortNumber", "80");
            // Only the exact text "1" counts as true; "true" or "yes" gives false.
            RunVersionFixes = GetConfig("//Common/RunVersionFixes", "1") == "1";

            if (String.IsNullOrWhiteSpace(listenAddress))
            {
                // Resolves the machine name and takes the first IPv4 address, so BuildURL produces
                // a LAN address instead of the loopback initializer.
                listenAddress = Dns.GetHostEntry(Dns.GetHostName()).AddressList.FirstOrDefault(ip => ip.AddressFamily == AddressFamily.InterNetwork).ToString();
            }

            // GetConfig applies its default only when the node is missing. A node that exists but
            // is empty returns "", so this check is what sets 80 in that case.
            if (String.IsNullOrWhiteSpace(listenPort))
            {
                listenPort = "80";
            }

            theme = GetConfig("//Common/Theme", "");

            templateFolder = GetConfig("//Common/Template", "");
            // For template "Default" this gives envPath + "Templates\Default\".
            templatePath = Path.Combine(envPath, string.Format(@"Templates\{0}\", templateFolder));

            //if default template, create a default folder if necessary
            Directory.CreateDirectory(templatePath);

            fileTypes = GetConfig("//Library/FileTypes", "");
            isCopyFiles = (GetConfig("//Library/CopyFiles", "")) == "1";

            // When the Database node is empty, dbFile is envPath itself.
            dbFile = Path.Combine(envPath, GetConfig("//Library/Database", ""));
            // Must run after templatePath is set above, because MergeTemplateConfig reads
            // template.xml and images from that folder.
            MergeTemplateConfig();

            // Rebuilds lyricDownloaders from the freshly loaded document.
            LoadLyricDownloaders();

            string cfgVal = GetConfig("//Library/FolderTypes", "Folder, Artis, Album");
            string[] itmVal = cfgVal.Split(',');
            // The default "Folder, Artis, Album" splits on commas and is trimmed to ["Folder",
            // "Artis", "Album"].
            FolderTypes = itmVal.Select(i => i.Trim()).ToList();


            cfgVal = GetConfig("//Library/MediaThemes", "Love, Nature, Family, Faith");
            itmVal = cfgVal.Split(',');
            MediaThemes = itmVal.Select(i => i.Trim()).ToList();
        }

        public void LoadRunTimeConfig()
        {
            // GetConfigInt passes an empty default, so a missing CreateLog node is created empty
            // and saved.
            logMessage = GetConfigInt("//Log/CreateLog") == 1;
            isDebug = GetConfig("//Common/Debug", "0") == "1";
            keepResultXML = GetConfig("//Log/KeepResultXML", "0") == "1";
            logHtmlRequest = GetConfig("//Log/LogHtmlRequests", "0") == "1";

            // Uses the Converter helper, unlike the queue delay below, which uses Convert.ToInt16.
            libraryImageWidth = Converter.ConvertToInt(GetConfig("//Library/LibraryImageWidth", "500"));

            // Convert.ToInt16 throws on non-numeric text or values outside the Int16 range. Called
            // from the constructor, that reaches its catch and sets isConfigured to false; called
            // from SetConfig, the error is logged.
            queueAnounceDelay = Convert.ToInt16(GetConfig("//Announcing/CountDown", "3"));

            // Uses an absolute path from the root element, while the lines above use // searches;
            // both expect the node under Configuration.
            ConnectMessage = GetConfig("/Configuration/Desktop/ConnectMessage", "");


        }

        public void LoadReleaseConfig()
        {
            // Resets the limits on every reload. The boolean permissions such as voteAllowed and
            // adminRemote are not reset, so they keep earlier values when the key is empty or
            // invalid.
            releaseVersion = string.Empty;

            queueSize = 5;
            libraryCount = 1;
            libraryLimit = 5000;
            remoteCount = 1;

            if (!tulhuur.IsEmpty())
            {
                Tulhuur tulhuurr = new Tulhuur();
                // Only when the check passes are the limits and permissions below taken from the
                // checker object. Otherwise the values just reset stay in place.
                if (tulhuurr.TulhuurShalgah(tulhuur))
                {
                    queueSize = tulhuurr.Daraalal();
                    queueRequestNameAllowed = (tulhuurr.NerAsuuh() > 0);
                    queueRequestPictureAllowed = (tulhuurr.ZuragAsuuh() > 0);
                    queueAnounceAllowed = (tulhuurr.NerZarlah() > 0);
                    libraryCount = tulhuurr.SangiinToo();
                    libraryLimit = tulhuurr.SangiinBagtaamj();
                    voteAllowed = (tulhuurr.SanalOgoh() > 0);
                    // serialKey and customerName come from fields of the checker object after a
                    // successful check.
                    serialKey = tulhuurr.tulhuur;

                    customerName = tulhuurr.hergelegch;

                    voteAllowed = (tulhuurr.SanalOgoh() > 0);
                    adminRemote = (tulhuurr.EronhiiUdirdlaga() > 0);
                    advancedRemote = (tulhuurr.TohirgooniiUdirdlaga() > 0);
                    remoteCount = tulhuurr.Udirdlaga();
                }
                else
                {
                    App.WriteLog("License key is invalid!");
                }
            }
        }


        /// <summary>
        /// Saves //Common/Template, which also reruns LoadRunTimeConfig, and then merges the new
        /// template's template.xml.
        /// </summary>
        public void SelectDefaultTemplate(string selectedTemplateName)
        {
            templateFolder = selectedTemplateName;
            templatePath = Path.Combine(App.config.envPath, string.Format(@"Templates\{0}\", templateFolder));

            // The Save flag is true, so config.xml is written before the merge. Values merged
            // afterwards stay in memory until another save.
            SetConfig("//Common/Template", templateFolder, true);
            MergeTemplateConfig();
        }
        /// <summary>
        /// Apend Tempalte configuration to runtime config
        /// </summary>
        public void MergeTemplateConfig()
        {
            // templatePath already ends with a backslash, so the resulting path contains a doubled
            // separator, which Windows path handling accepts.
            string tmpCfg = string.Format(@"{0}\template.xml", templatePath);

            try
            {
                // Without template.xml, the config.xml values stand, and the field reads below
                // still run.
                if (File.Exists(tmpCfg))
                {
                    XmlDocument tmplDoc = new XmlDocument();
                    tmplDoc.Load(tmpCfg);

                    // Each helper call copies the text of one node, and only when that node exists
                    // in both documents. A template cannot add a node that config.xml lacks.
                    MergeTemplateConfigHelper(ref tmplDoc, "//Template/HomePage");
                    MergeTemplateConfigHelper(ref tmplDoc, "//Template/FolderPage");
                    MergeTemplateConfigHelper(ref tmplDoc, "//Template/SearchPage");
                    MergeTemplateConfigHelper(ref tmplDoc, "//Template/TopPage");
                    MergeTemplateConfigHelper(ref tmplDoc, "//Template/RecentPage");
                    MergeTemplateConfigHelper(ref tmplDoc, "//Template/NewPage");
                    MergeTemplateConfigHelper(ref tmplDoc, "//Template/FavoritiesPage");
                    MergeTemplateConfigHelper(ref tmplDoc, "//Template/EntityPage");
                    MergeTemplateConfigHelper(ref tmplDoc, "//Template/VotePage");
                    MergeTemplateConfigHelper(ref tmplDoc, "//Template/PlayingPage");

                    MergeTemplateConfigHelper(ref tmplDoc, "//Template/Favorities");
                    MergeTemplateConfigHelper(ref tmplDoc, "//Template/SelectLimit");
                    MergeTemplateConfigHelper(ref tmplDoc, "//Template/SearchLimit");
                    MergeTemplateConfigHelper(ref tmplDoc, "//Template/TopPlayed");
                    MergeTemplateConfigHelper(ref tmplDoc, "//Template/RecentlyPlayed");
                    MergeTemplateConfigHelper(ref tmplDoc, "//Template/NewlyAdded");

                    MergeTemplateConfigHelper(ref tmplDoc, "//Template/QueuePage");
                    MergeTemplateConfigHelper(ref tmplDoc, "//Template/EntityImage");
                    MergeTemplateConfigHelper(ref tmplDoc, "//Template/FolderImage");
                    MergeTemplateConfigHelper(ref tmplDoc, "//Template/BackgroundImage");
                    MergeTemplateConfigHelper(ref tmplDoc, "//Template/ParticipantName");
                    MergeTemplateConfigHelper(ref tmplDoc, "//Template/ParticipantImage");
                }
            }
            catch (System.Exception ex)
            {
                App.WriteLog(string.Format("Error working with template configuration file [{0}], Error : {1}", tmpCfg, ex.Message));
            }

            // These reads run whether or not the merge succeeded. An absent node is created empty
            // and saved, and that save also writes the merged template values to config.xml.
            topPlayed = GetConfigInt("/Configuration/Template/TopPlayed");
            recentPlayed = GetConfigInt("/Configuration/Template/RecentlyPlayed");
            newAdded = GetConfigInt("/Configuration/Template/NewlyAdded");
            loadFavorite = GetConfigInt("/Configuration/Template/Favorities") > 0;

            selectLimit = GetConfigInt("/Configuration/Template/SelectLimit");
            searchLimit = GetConfigInt("/Configuration/Template/SearchLimit");

            templateHomePage = GetConfig("/Configuration/Template/HomePage", "");
            templateFolderPage = GetConfig("/Configuration/Template/FolderPage", "");
            templateSearchPage = GetConfig("/Configuration/Template/SearchPage", "");
            templateTopPage = GetConfig("/Configuration/Template/TopPage", "");
            templateRecentPage = GetConfig("/Configuration/Template/RecentPage", "");
            templateNewPage = GetConfig("/Configuration/Template/NewPage", "");
            templateFavoritiesPage = GetConfig("/Configuration/Template/FavoritiesPage", "");
            templateEntityPage = GetConfig("/Configuration/Template/EntityPage", "");
            templatePlayingPage = GetConfig("/Configuration/Template/PlayingPage", "");
            templateQueuePage = GetConfig("/Configuration/Template/QueuePage", "");
            // VotePage is the only page setting here with a non-blank default.
            templateVotePage = GetConfig("/Configuration/Template/VotePage", "vote.html");

            // LocateTemplateImageFile returns "" when the image exists in neither images folder,
            // so these default image fields can be empty.
            defaultEntityImage = LocateTemplateImageFile(GetConfig("/Configuration/Template/EntityImage", "entity.jpg"));
            defaultFolderImage = LocateTemplateImageFile(GetConfig("/Configuration/Template/FolderImage", "folder.jpg"));
            defaultBgImage = LocateTemplateImageFile(GetConfig("/Configuration/Template/BackgroundImage", "bg.jpg"));
            defaultParticipantName = GetConfig("/Configuration/Template/ParticipantName", "Guest");
            defaultParticipantImage = LocateTemplateImageFile(GetConfig("/Configuration/Template/ParticipantImage", "participant.jpg"));
        }

        #region Misc

        /// <summary>
        /// A mutex is created only while bFirstInstance is false. Once it is true, later calls
        /// return true without creating another mutex.
        /// </summary>
        public bool SingleRun()
        {
            if (!bFirstInstance)
            {
                // The Global\ prefix makes the name visible across all Windows sessions.
                // initiallyOwned is true, so the creator holds the mutex, and keeping it in a
                // field keeps the handle open for the life of this object.
                moGlobalMutex = new Mutex(true, @"Global\{5974BF48-910B-4BFF-A84A-4603A301A09C}", out bFirstInstance);
            }
            return bFirstInstance;
        }

        /// <summary>
        /// Copies the inner text of one node from the template document into configXml. It changes
        /// memory only; it never saves.
        /// </summary>
        private void MergeTemplateConfigHelper(ref XmlDocument tmplDoc, string xmlPath)
        {
            try
            {
                // The same XPath is evaluated in both documents, so both must use matching element
                // names under the root.
                XmlNode nodeCfg = configXml.SelectSingleNode(xmlPath);
                XmlNode nodeTmp = tmplDoc.SelectSingleNode(xmlPath);

                if (nodeTmp != null && nodeCfg != null)
                {
                    nodeCfg.InnerText = nodeTmp.InnerText;
                }

            } catch (System.Exception ex)
            {
                App.WriteLog(string.Format("Copying template Configuration error [{0}], Error : {1}", xmlPath, ex.Message));
            }
        }

        public string GetConfig(XmlNode xmlNode, string configName, string defaultVal = "")
        {
            string ret = defaultVal;
            try
            {
                ret = xmlNode.SelectSingleNode(configName).InnerText;

            } catch (System.Exception ex)
            {
                App.WriteLog(string.Format("Configuration read error: {0}, Error : {1}", configName, ex.Message));
            }
            return ret;
        }

        /// <summary>
        /// An existing node returns its InnerText even when empty, and the default is ignored. A
        /// missing node is created with the default and the whole document is saved at once, so on
        /// first run, for example, //Common/Theme is added to config.xml as an empty element.
        /// </summary>
        public string GetConfig(string configName, string defaultVal = "")
        {
            string ret = defaultVal;
            try
            {
                XmlNode cfg = configXml.SelectSingleNode(configName);
                if(cfg != null)
                {
                    ret = cfg.InnerText;
                } else
                {
                    XMLUtils.CreateNodeFromXPath(configXml, configName, defaultVal);
                    configXml.Save(configFile);
                }

            }
            catch (System.Exception ex)
            {
                App.WriteLog(string.Format("Configuration read error: {0}, Error : {1}", configName, ex.Message));
            }
            return ret;
        }

        public int GetConfigInt(string configName)
        {
            // The empty default means a missing node is created empty before conversion.
            return Converter.ConvertToInt(GetConfig(configName));
        }
        /// <summary>
        /// " 2 " is trimmed to "2", which converts to 2, so the result is true. "0" and a blank
        /// value both give false.
        /// </summary>
        public bool GetConfigBool(string configName)
        {
            bool ret = false;
            string cfgVal = GetConfig(configName);
            if (!string.IsNullOrWhiteSpace(cfgVal))
            {
                cfgVal = cfgVal.Trim();
                ret = Converter.ConvertToInt(cfgVal) > 0;
            }
            return ret;
        }

        /// <summary>
        /// Creates the node when absent. With Save true, it writes config.xml and reruns
        /// LoadRunTimeConfig; with Save false, the change stays in memory for a later batch save.
        /// </summary>
        public void SetConfig(string configName, string configVal, bool Save = true)
        {
            try
            {
                XmlNode cfg = configXml.SelectSingleNode(configName);
                if (cfg != null)
                {
                    cfg.InnerText = configVal;
                } else
                {
                    XMLUtils.CreateNodeFromXPath(configXml, configName, configVal);
                }

                if (Save)
                {
                    configXml.Save(configFile);
                    // Only the run-time flags are refreshed. Paths, port, template and limits
                    // change only after ReLoadConfig or LoadConfig.
                    LoadRunTimeConfig();
                }

            }
            catch (System.Exception ex)
            {
                App.WriteLog(string.Format("Configuration write error: {0}, Error : {1}", configName, ex.Message));
            }
        }

        /// <summary>
        /// Reads a page from the named template folder, expands its include tags, trims it and
        /// writes it to exportFile. Returns true only when the result is non-blank. A blank source
        /// still writes an empty file but returns false.
        /// </summary>
        public bool BuildTemplateFile(string exportFile, string templateName, string userTemplate)
        {
            string fileContent = "";
            try
            {

                // Uses the userTemplate argument rather than the current templateFolder.
                string templateFile = string.Format(@"Templates\{0}\{1}", userTemplate, templateName);
                string sourceFile = Path.Combine(envPath, templateFile);

                using (StreamReader sr = new StreamReader(sourceFile))
                {
                    fileContent = sr.ReadToEnd();
                    sr.Close();
                }

                // Passes userTemplate so that included files resolve in the same template folder;
                // isAdmin is false, so no Admin subfolder is tried.
                fileContent = TemplatePageInclude(fileContent, false, userTemplate);
                fileContent = fileContent.Trim();

                using (StreamWriter sw = new StreamWriter(exportFile))
                {
                    sw.Write(fileContent);
                    sw.Flush();
                    sw.Close();
                }

            }
            catch (System.Exception ex)
            {
                // Clearing the content makes any read or write failure return false.
                fileContent = "";
                App.WriteLog(string.Format("Building template failed : {0}, Error : {1}", templateName, ex.Message));
            }


            return !string.IsNullOrWhiteSpace(fileContent);
        }

        public string GetTemplateFile(string templateName)
        {
            string templateFile = string.Format(@"Templates\{0}\{1}", templateFolder, templateName);
            return Path.Combine(envPath, templateFile);
        }

        public string TemplatePageInclude(string mainPage, bool isAdmin = false, string userTemplate = null)
        {

            // For <include file="menu.html" />, group 1 is ="menu.html" followed by a space. The
            // trims below reduce it to menu.html.
            Regex pattern = new Regex("<include[^>]*(?:file)(.*)/>", RegexOptions.IgnoreCase);
            MatchCollection mc = pattern.Matches(mainPage);
            // Matches come from the page as first passed in, so include tags inside inserted
            // content are not expanded.
            foreach (Match mtch in mc)
            {
                string pageVal = mtch.Groups[1].Value;
                pageVal = pageVal.Trim();
                pageVal = pageVal.TrimStart('=');
                pageVal = pageVal.Trim();
                pageVal = pageVal.Trim('"');
                pageVal = pageVal.Trim();

                string fileContent = string.Empty;
                bool hasContent = false;
                // Admin pages try Templates\{template}\Admin\{file} first and fall back to the
                // normal template folder when that file is absent.
                if (isAdmin)
                {
                    string adminTemplateFile = string.Format(@"Templates\{0}\Admin\{1}", userTemplate ?? templateFolder, pageVal);
                    string srcAdminFile = Path.Combine(envPath, adminTemplateFile);
                    if (File.Exists(srcAdminFile))
                    {
                        fileContent = File.ReadAllText(srcAdminFile);
                        hasContent = true;
                    }
                }

                if (!hasContent)
                {
                    // A null userTemplate falls back to the current templateFolder.
                    string tmplateFile = string.Format(@"Templates\{0}\{1}", userTemplate ?? templateFolder, pageVal);
                    string srcFile =  Path.Combine(envPath, tmplateFile);
                    if (File.Exists(srcFile))
                    {
                        fileContent = File.ReadAllText(srcFile);
                        hasContent = true;
                    }

                }

                // A tag whose file is found in neither place stays in the page unchanged.
                if (hasContent)
                {
                    // Replace swaps every identical copy of the tag at once, so a later match with
                    // the same text finds nothing left to replace.
                    mainPage = mainPage.Replace(mtch.Value, fileContent);
                }
            }

            return mainPage;
        }



        /// <summary>
        /// Returns the stored headerContent when isHeaderRead is true. Admin and non-admin calls
        /// share that one stored value.
        /// </summary>
        public string GetTemplateHeader(bool isAdmin = false)
        {
            if (!isHeaderRead)
            {
                // For admin pages the file name becomes "adminheader.html" in the same template
                // folder.
                string hFile = string.Format(@"Templates\{0}\{1}header.html", templateFolder, (isAdmin ? "admin" : ""));
                string srcFile = Path.Combine(envPath, hFile);

                // There is no try here, so a missing header file throws to the caller.
                StreamReader tr = new StreamReader(srcFile);
                headerContent = tr.ReadToEnd();
                tr.Close();
            }

            return headerContent;
        }

        public string GetTemplateFooter(bool isAdmin = false)
        {
            if (!isFooterRead)
            {
                // For admin pages the file name becomes "adminfooter.html".
                string f_File = string.Format(@"Templates\{0}\{1}footer.html", templateFolder, (isAdmin ? "admin" : ""));
                string srcFile = Path.Combine(envPath, f_File);

                StreamReader fr = new StreamReader(srcFile);
                footerContent = fr.ReadToEnd();
                fr.Close();
            }
            return footerContent;
        }


        /// <summary>
        /// Rebuilds lyricDownloaders from every /Configuration/LyricDownloaders/Downloader node and
        /// returns how many are held.
        /// </summary>
        public int LoadLyricDownloaders()
        {
            try
            {
                lyricDownloaders.Clear();

                string xPath = string.Format("/Configuration/LyricDownloaders/Downloader");
                XmlNodeList xmlNodeList = configXml.SelectNodes(xPath);

                foreach (XmlNode xmlNode in xmlNodeList)
                {
                    LyricDownloaders handler = new LyricDownloaders();
                    // The Name attribute becomes the dictionary key; a missing attribute gives an
                    // empty name.
                    handler.downloaderName = GetConfig(xmlNode, "@Name", "");
                    // The path becomes absolute only when it exists under the executable folder;
                    // otherwise it is kept as written.
                    handler.handlerPath = GetAbsPath(GetConfig(xmlNode, "Path", ""));
                    handler.commandParam = GetConfig(xmlNode, "Params", "");
                    handler.resultConsole = Converter.ConvertToInt((GetConfig(xmlNode, "ResultConsole", "0")))>0;
                    handler.resultFile = GetConfig(xmlNode, "ResultFile", "");

                    // Dictionary.Add throws on a duplicate name. The catch below logs it, the
                    // remaining nodes are skipped, and the count covers only the entries added
                    // before it.
                    lyricDownloaders.Add(handler.downloaderName, handler);
                }

            }
            catch (System.Exception ex)
            {
                App.WriteLog(string.Format("Get lyrics downloaders list failed, Error : {0}", ex.Message));
            }

            return lyricDownloaders.Count;
        }

        #endregion

        #region Helpers



        /// <summary>
        /// 1536 gives log base 1024 of about 1.06, floored to 1, and 1536 / 1024 = 1.5, so the
        /// result is "1.5KB". Negative input keeps its sign, and 0 gives "0B".
        /// </summary>
        public static String BytesToString(long byteCount)
        {
            string[] suf = { "B", "KB", "MB", "GB", "TB", "PB", "EB" }; //Longs run out around EB
            if (byteCount == 0)
                return "0" + suf[0];
            long bytes = Math.Abs(byteCount);
            // The floor of the base-1024 logarithm picks the suffix index.
            int place = Convert.ToInt32(Math.Floor(Math.Log(bytes, 1024)));
            double num = Math.Round(bytes / Math.Pow(1024, place), 1);
            return (Math.Sign(byteCount) * num).ToString() + suf[place];
        }

        /// <summary>
        /// Stores the value under the key "objectName.propertyName" in appSettings of the
        /// executable's .config. Blank names do nothing.
        /// </summary>
        public void SaveSetting(string objectName, string propertyName, string propertyVal)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(objectName) && !string.IsNullOrWhiteSpace(propertyName))
                {
                    string settingName = string.Format("{0}.{1}", objectName, propertyName);
                    if (appSetting.AppSettings.Settings[settingName] == null)
                    {
                        appSetting.AppSettings.Settings.Add(settingName, propertyVal);
                        // A new key saves the full section; an existing key saves only what
                        // changed.
                        appSetting.Save(ConfigurationSaveMode.Full);
                    }
                    else
                    {
                        appSetting.AppSettings.Settings[settingName].Value = propertyVal;
                        appSetting.Save(ConfigurationSaveMode.Modified);
                    }
                }
            }
            catch (System.Exception ex)
            {
                App.WriteLog(string.Format("Save settings failed: {0}.{1}, Error : {2}", objectName, propertyName, ex.Message));
            }
        }

        /// <summary>
        /// Returns propertyVal as the fallback when either name is blank, when the key is absent,
        /// or when reading fails.
        /// </summary>
        public string GetSetting(string objectName, string propertyName, string propertyVal)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(objectName) && !string.IsNullOrWhiteSpace(propertyName))
                {
                    string settingName = string.Format("{0}.{1}", objectName, propertyName);

                    if (appSetting.AppSettings.Settings[settingName] == null)
                    {
                        return propertyVal;
                    }
                    else
                    {
                        return appSetting.AppSettings.Settings[settingName].Value;
                    }
                }
            }
            catch (System.Exception ex)
            {
                App.WriteLog(string.Format("Load settings failed: {0}.{1}, Error : {2}", objectName, propertyName, ex.Message));
            }

            return propertyVal;
        }

        /// <summary>
        /// "LIBRARY:\Songs\a.mp3" drops its first nine characters, the prefix length, and is
        /// combined with the selected library's folder into {library}\Songs\a.mp3.
        /// </summary>
        public string GetLibraryFilePath(string libRelativePath)
        {
            if (libRelativePath.IndexOf("LIBRARY:\\", StringComparison.OrdinalIgnoreCase) > -1)
            {
                libRelativePath = Path.Combine(App.selectedLibrary.PathOnly, libRelativePath.Substring(9).TrimStart('\\'));
            }
            return libRelativePath;
        }


        /// <summary>
        /// Returns exePath + "\" + path when that file or folder exists, and otherwise returns path
        /// unchanged. An empty path gives exePath + "\", because that folder exists.
        /// </summary>
        public string GetAbsPath(string path)
        {
            string absPath = this.exePath + "\\" + path.TrimStart('\\');
            if (File.Exists(absPath))
            {
                path = absPath;
            }
            else
            if (Directory.Exists(absPath))
            {
                path = absPath;
            }

            return path;
        }

        public double GetSoundVolume()
        {
            // The setting is a percentage: 75 becomes 0.75, and the default of 50 becomes 0.5.
            double vol = Converter.ToDouble(GetConfig("/Configuration/Common/SoundVolume", "50"), 50);
            return vol / 100.00;
        }

        /// <summary>
        /// Maps the program's pseudo-URLs to disk paths. The FOLDERIMAGE, ENTITYIMAGE and BGIMAGE
        /// forms read activeLibrary.PathOnly, so they need a non-null activeLibrary.
        /// </summary>
        public string GetFilePath(string fileURL, bool fromWeb = true, LibraryVM activeLibrary = null)
        {
            int posn = -1;
            // IndexOf finds a prefix anywhere in the text, and whatever precedes it is dropped.
            // The first branch that matches wins.
            if ((posn = fileURL.IndexOf("TEMPLATE://", StringComparison.OrdinalIgnoreCase)) > -1)
            {
                fileURL = App.config.templatePath + @"\" + fileURL.Substring(posn + "TEMPLATE://".Length);
            }
            else if ((posn = fileURL.IndexOf("DEFAULTENTITYIMAGE", StringComparison.OrdinalIgnoreCase)) > -1)
            {
                // A default image field can be "" when no image was located. It then falls through
                // to the template folder path itself.
                fileURL = App.config.defaultEntityImage;
            }
            else if ((posn = fileURL.IndexOf("DEFAULTFOLDERIMAGE", StringComparison.OrdinalIgnoreCase)) > -1)
            {
                fileURL = App.config.defaultFolderImage;
            }
            else if ((posn = fileURL.IndexOf("DEFAULTPARTICIPANTMAGE", StringComparison.OrdinalIgnoreCase)) > -1)
            {
                fileURL = App.config.defaultParticipantImage;
            }
            else if ((posn = fileURL.IndexOf("DEFAULTBGIMAGE", StringComparison.OrdinalIgnoreCase)) > -1)
            {
                fileURL = App.config.defaultBgImage;
            }
            else if ((posn = fileURL.IndexOf("FOLDERIMAGE://", StringComparison.OrdinalIgnoreCase)) > -1)
            {
                fileURL = activeLibrary.PathOnly + @"/Images/" + fileURL.Substring(posn + "FOLDERIMAGE://".Length);
            }
            else if ((posn = fileURL.IndexOf("ENTITYIMAGE://", StringComparison.OrdinalIgnoreCase)) > -1)
            {
                fileURL = activeLibrary.PathOnly + @"/Images/" + fileURL.Substring(posn + "ENTITYIMAGE://".Length);
            }
            else if ((posn = fileURL.IndexOf("BGIMAGE://", StringComparison.OrdinalIgnoreCase)) > -1)
            {
                fileURL = activeLibrary.PathOnly + @"" + fileURL.Substring(posn + "BGIMAGE://".Length);
            }
            else if ((posn = fileURL.IndexOf("FILE://", StringComparison.OrdinalIgnoreCase)) > -1)
            {
                fileURL = fileURL.Substring(posn + "FILE://".Length);
            }


            // "/css//site.css" becomes "css\site.css": the leading slash goes, slashes turn into
            // backslashes, and each doubled backslash is collapsed once.
            fileURL = fileURL.TrimStart('/');
            fileURL = fileURL.Replace('/', '\\');
            fileURL = fileURL.Replace(@"\\", @"\");

            // Only a rooted path is taken as it is; any other is looked up in the template folder
            if (Path.IsPathRooted(fileURL) && File.Exists(fileURL))
            {
                return fileURL;
            }

            fileURL = fileURL.TrimStart('\\');
            // "css\site.css" becomes templatePath + "css\site.css".
            fileURL = Path.Combine(App.config.templatePath, fileURL);

            return fileURL;
        }

        /// <summary>
        /// Returns the path under the executable folder when that file exists, and otherwise the
        /// slash-normalised relative name.
        /// </summary>
        public string LocateRunTimeFile(string filename)
        {
            filename = filename.TrimStart('/');
            filename = filename.Replace('/', '\\');

            string loc = Path.Combine(App.config.exePath, filename);
            if (File.Exists(loc))
            {
                return loc;
            }

            return filename;

        }

        public string BuildURL(string action)
        {
            string retURL = string.Format("http://{0}", listenAddress);
            if (!string.IsNullOrWhiteSpace(listenPort))
            {
                retURL += string.Format(":{0}/", listenPort);
            }

            action = action.TrimStart('?');
            action = action.TrimStart('/');

            if (!string.IsNullOrWhiteSpace(action))
            {
                retURL += string.Format("?{0}", action);
            }

            return retURL;
        }

        /// <summary>
        /// "\img\a.jpg" becomes "/img/a.jpg". The result always starts with exactly one slash.
        /// </summary>
        public static string GetRelativeURL(string url)
        {
            string retURL = url;
            retURL = retURL.Replace('\\', '/');

            retURL = retURL.TrimStart('/');
            retURL = '/' + retURL;

            return retURL;
        }

        /// <summary>
        /// Looks in the template's Images folder first, then in the executable's Images folder, and
        /// returns "" when neither has the file.
        /// </summary>
        public string LocateTemplateImageFile(string imageName)
        {

            string loc = Path.Combine(templatePath, "Images", imageName);
            if (File.Exists(loc))
            {
                return loc;
            }

            loc = Path.Combine(exePath, "Images", imageName);
            if (File.Exists(loc))
            {
                return loc;
            }

            return "";
        }

        public string MakeEntityImageFile(string entityType, long entityKey, string imageFile)
        {

            int imgID = 0;
            string impFile = "";
            try
            {

                string ext = Path.GetExtension(imageFile);

                while (true)
                {
                    // With type "Artist" and key 42, it tries Artist_42_0.jpg, then
                    // Artist_42_1.jpg and so on. The extension is always .jpg whatever the source
                    // format.
                    impFile = string.Format("{0}\\{1}_{2}_{3}{4}", App.selectedLibrary.PathOnly, entityType, entityKey, imgID++, ".jpg");
                    if (!File.Exists(impFile))
                    {
                        break;
                    }
                    else
                    {
                        // Each name that already exists is queued for deletion by the finalizer
                        // before the next number is tried.
                        deleteFileList.Add(impFile);
                    }
                }

                // Passes libraryImageWidth and the JPEG format, so the stored copy follows the
                // configured width.
                Graphics.ResizeAndSave(imageFile, impFile, App.config.libraryImageWidth, ImageFormat.Jpeg);
                File.SetAttributes(impFile, FileAttributes.Normal);

                impFile = "/ENTITYIMAGE://" + Path.GetFileName(impFile);

            }
            catch (System.Exception ex)
            {
                impFile = "";
                App.WriteLog(string.Format("Creating entity image failed, Entity : {0}, Source Image : {1}, Error : {2}", entityKey, imageFile, ex.Message));
            }

            return impFile;
        }

        #endregion



        /// <summary>
        /// Logs the start, recreates and then verifies the library tables, runs the media players'
        /// version fix, and logs the end, in that order.
        /// </summary>
        public void ConcurrencyCheck()
        {
            App.logWriter.WriteLog("Starting database concurrency check process ... ");
            App.mediaLibrary.ReCreateTables();
            App.mediaLibrary.VerifyTables();
            App.mediaPlayers.VersionFix();
            App.logWriter.WriteLog("\tfinished... ");
        }

        /// <summary>
        /// Saves the in-memory document, including any merged template values and unsaved edits, to
        /// the given path. Returns false and logs when saving fails.
        /// </summary>
        public bool ExportDataToXMLFile(string xmlFile)
        {
            bool ret = true;
            try
            {
                configXml.Save(xmlFile);

            }
            catch (Exception ex)
            {
                ret = false;
                App.logWriter.WriteLog(string.Format("XML Writer exception : {0}", ex.Message));
            }

            return ret;
        }

        /// <summary>
        /// Applies query-string edits to config.xml, then saves once and refreshes the run-time
        /// flags when at least one key matched.
        /// </summary>
        public void WebConfigEdit(NameValueCollection queryString)
        {
            try
            {
                bool isModified = false;
                string cfgValue = string.Empty;

                //Every query key holding a '-' is taken as a configuration path
                foreach (string key in queryString)
                {
                    cfgValue = queryString[key];
                    // The dash must not be the first character; a key with a leading dash or no
                    // dash is ignored.
                    if (key.IndexOf('-') > 0)
                    {
                        isModified = true;
                        // "Configuration-Common-PortNumber=8080" becomes the path
                        // "/Configuration/Common/PortNumber" with the value 8080.
                        string cfgPath = key.Replace('-', '/');
                        cfgPath = cfgPath.TrimStart('/');
                        cfgPath = '/' + cfgPath;
                        // Save is false so that several keys are written in one batch below
                        // instead of one save per key.
                        SetConfig(cfgPath, cfgValue, false);
                    }
                }

                if (isModified)
                {
                    configXml.Save(configFile);
                    // Only the run-time flags reload. Edited paths or ports take effect after
                    // ReLoadConfig.
                    LoadRunTimeConfig();
                }

            }
            catch (Exception e)
            {
                App.logWriter.WriteLog("Web config edit failed  : {0}".FormatWith(e.Message));
            }

        }
    }
}
