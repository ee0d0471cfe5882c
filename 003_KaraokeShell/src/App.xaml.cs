/*
 * Holds the program's shared state in static fields that every window reads, and decides at
 * startup which window opens first. The constructor builds the logger, config library,
 * transliteration overrides, licence and libraries only when the configuration is marked as
 * configured, and otherwise shuts the application down. The startup handler then clears temporary
 * files and picks the start window from the first command-line argument, or opens the wizard when
 * no library exists. LoadObjects is called later with the main window to create the player, queue
 * and participant objects and start the web request server. Logging, resource lookup and
 * translation go through the static helpers at the end.
 */
using KaraokeShell.DLLS;
using MahApps.Metro;
using System;
using System.Configuration;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using System.IO;
using System.Threading;
using System.Windows.Controls;

namespace KaraokeShell
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public static Window mainWindow = null;
        public static MahApps.Metro.Controls.MetroWindow libraryEditor = null;
        public static LanguageTranslation languageTranslate = new LanguageTranslation();
        /// <summary>
        /// Built by the static initializer, so isConfigured can be read before the constructor has
        /// set anything else up.
        /// </summary>
        public static Configuration config = new Configuration();
        public static LogWriter logWriter = null;
        public static ConfigLibrary configLibrary = null;
        public static MediaLibrary mediaLibrary = null;
        public static Libraries libraries = null;
        public static QueueHandler queueHandler = null;
        public static Participants participants = null;
        public static MediaPlayers mediaPlayers = null;
        public static LibraryVM selectedLibrary = null;
        public static MediaHandler mediaHandler = null;
        public static Utils utils = null;

        public static object lockPlayer = new object();
        public static object lockLogger = new object();
        public static object lockQueue = new object();

        public static WebRequest webRequest = null;
        public static Participant participant = null;
        public static System.Diagnostics.Process mediaPlayer = null;
        public static bool isManuallyStopped = false;
        public static bool isStartedWithEmptyLibrary = false;

        /// <summary>
        /// The setter discards any value it is given, so config can only be replaced through the
        /// static field.
        /// </summary>
        public Configuration Config
        {
            get { return config; }
            set { }
        }

        public App()
        {
            if (config.isConfigured)
            {
                utils = new Utils();
                logWriter = new LogWriter(false);
                OSDlls.ApplyOSDlls();
                configLibrary = new ConfigLibrary();
                // The saved transliteration overrides apply from start, not only after the dialog's OK.
                TransliterateOverride transliterateOverride = new TransliterateOverride();
                transliterateOverride.LoadOverrideTable();
                transliterateOverride.UpdateCustomDictionary();
                // The licence is applied before the libraries are read, so its library count holds.
                config.tulhuur = configLibrary.TulhuurAvah();
                config.LoadReleaseConfig();
                libraries = new Libraries();
                // The editor works on the library it used last, else the first one; queued songs use their own.
                if (libraries.Count > 0)
                {
                    // When the stored LastLibrary key matches no library, GetLibrary hands back
                    // EmptyLibrary, and the check below falls back to the first library.
                    selectedLibrary = libraries.GetLibrary(config.GetConfigInt("//LibraryEditor/LastLibrary"));
                    if (selectedLibrary == libraries.EmptyLibrary)
                    { selectedLibrary = libraries[0]; }
                    mediaLibrary = selectedLibrary.mediaLibrary;
                }
                // Returning here is what skips the shutdown below for a configured installation.
                return;
            }
            // Without a configuration none of the objects above exist, so the application is shut
            // down instead of running half-built.
            Current.Shutdown();
        }

        /// <summary>
        /// The null checks make the player, handler, queue and participant objects survive repeated
        /// calls, but a new WebRequest is created and started on every call. Any failure is logged
        /// and ends the application.
        /// </summary>
        public static void LoadObjects(object _mainObject)
        {
            try
            {
                // The upgrade path passes null, which leaves mainWindow null, and the fade methods
                // below then do nothing.
                mainWindow = (Window)_mainObject;

                if (mediaPlayers == null)
                { mediaPlayers = new MediaPlayers(); }

                if (mediaHandler == null)
                { mediaHandler = new MediaHandler(); }

                if (queueHandler == null)
                { queueHandler = new QueueHandler(); }

                if (participants == null)
                { participants = new Participants(); }

                webRequest = new WebRequest();
                webRequest.StartServer();
            }
            catch(Exception ex)
            {
                logWriter.LogException("Load objects error", ex);
                Current.Shutdown();
            }
        }

        /// <summary>
        /// Before the logger exists, such as in an unconfigured start, the message is shown in a
        /// message box instead of being lost.
        /// </summary>
        public static void WriteLog(string logMessage)
        {
            if (logWriter == null)
            { System.Windows.MessageBox.Show(logMessage, "Log Message", MessageBoxButton.OK, MessageBoxImage.Information); }
            else
            {
                logWriter.WriteLog(logMessage);
            }
        }

        /// <summary>
        /// Falls back to the key itself when FindResource throws or the resource is not a string,
        /// so a missing "DIALOG_X" comes back as "DIALOG_X" and callers still get text to show.
        /// </summary>
        public static string GetResource(string resName)
        {
            string retVal = resName;
            try
            {
                retVal = (string)Current.FindResource(resName);
            }
            catch (Exception ex)
            {
                logWriter.WriteLog(string.Format("Resource [{0}] not found : {1}", resName, ex.Message));
            }
            return retVal;
        }

        private void Application_Startup_1(object sender, StartupEventArgs e)
        {
            try
            {
                // Only the top-level files of the temp folder are deleted; subfolders stay.
                if (!config.keepResultXML)
                {
                    DirectoryInfo dirInfo = new DirectoryInfo(config.envPathTemp);
                    foreach (FileInfo file in dirInfo.GetFiles())
                    { file.Delete(); }
                }
            }
            catch (Exception ex)
            { logWriter.WriteLog(string.Format("Loading theme [{0}] failed, Error : {1}", config.theme, ex.Message)); }

            // With no library the wizard opens and any command-line argument is ignored.
            if (libraries.Count < 1)
            {
                isStartedWithEmptyLibrary = true;
                StartupUri = new Uri(@"DialogWizard.xaml", UriKind.Relative);
                return;
            }

            
            // Only the first argument is looked at; an unknown one falls through to the main
            // window.
            if (e.Args.Length >= 1 && e.Args[0] == "-config")
            {
                StartupUri = new Uri(@"LibraryTree.xaml", UriKind.Relative);
            }
            else if (e.Args.Length >= 1 && e.Args[0] == "-restart")
            {
                logWriter.WriteLog("Restart requested!");
                var loopCtr = 0;
                // Waits for the previous instance to release the single-run check, one second per
                // try. SingleRun failing 15 times in a row raises loopCtr to 15 after about 15
                // seconds and ends this instance.
                while (!config.SingleRun())
                {
                    loopCtr++;
                    System.Threading.Thread.Sleep(1000);
                    if (loopCtr >= 15)
                    {
                        logWriter.WriteLog("Restarted failed, previous instance not shutting down, exiting!");
                        Current.Shutdown();
                        return;
                    }
                }
                StartupUri = new Uri(@"MainWindow.xaml", UriKind.Relative);
            }
            else if (e.Args.Length >= 1 && e.Args[0] == "-player")
            {
                // The player-only mode creates just the media players, without the queue,
                // participants or web server from LoadObjects.
                mediaPlayers = new MediaPlayers();
                StartupUri = new Uri(@"DialogPlayer.xaml", UriKind.Relative);
            }
            else if (e.Args.Length >= 1 && e.Args[0] == "-upgrade")
            {
                // The upgrade mode sets no StartupUri: it loads the objects, runs the concurrency
                // check and exits without showing a window.
                LoadObjects(null);
                config.ConcurrencyCheck();
                Current.Shutdown();
            }
            else
            { StartupUri = new Uri(@"MainWindow.xaml", UriKind.Relative); }
        }

        public static void MainWindowFadeOut()
        {
            // Hides the window at once on the calling thread.
            if (mainWindow != null) { mainWindow.Visibility = Visibility.Hidden; }
        }
        public static void MainWindowFadeIn()
        {
            if (mainWindow != null)
            {
                // BeginInvoke queues the change on the UI dispatcher and returns without waiting,
                // so this can be called from a worker thread; errors are only logged.
                System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() => {
                    try
                    {
                        mainWindow.Visibility = Visibility.Visible;
                    }
                    catch (Exception ex) { logWriter.WriteLog("Announce window close error  : {0}".FormatWith(ex.Message)); }
                }));
            }
        }

        public static string Trans(string inputString)
        {
            return languageTranslate.Translate(inputString);
        }
    }
}
