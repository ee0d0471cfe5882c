/*
 * Appends timestamped, numbered messages to a log file and, when logBox is set, mirrors them into
 * that TextBox. In cache mode it only collects them in cachedLog. Normal construction reads the
 * file name and size limit from App.config, archives an oversized existing log and writes a start
 * banner. WriteLog takes App.lockLogger, and WriteFile swallows every exception, so a failed write
 * never reaches the caller.
 */
using System;
using System.IO;
using System.Text;
using System.Windows;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Threading;

namespace KaraokeShell
{
    public class LogWriter
    {
        /// <summary>
        /// Incremented per WriteLog call, so the first message is #1.
        /// </summary>
        private int logID = 0;
        /// <summary>
        /// Archive threshold in bytes; 0 or less disables archiving.
        /// </summary>
        private long logFileSize = 0;
        
        public string logFile = "";
        public bool cacheMode = false;
        public TextBox logBox;
        public string ProcessID = string.Empty;
        public string lastMessage = string.Empty;

        private string currentPath = "";
        public StringBuilder cachedLog = new StringBuilder();

        /// <summary>
        /// In cache mode no config is read and logFile stays empty.
        /// </summary>
        public LogWriter(bool _cacheMode = false)
        {
            cacheMode = _cacheMode;
            if (!cacheMode)
            {
                currentPath = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                logFile = System.IO.Path.Combine(App.config.envPathLogs, App.config.GetConfig("//Log/Filename", ""));
                logFileSize = Convert.ToInt64(App.config.GetConfig("//Log/Filesize", ""));

                StartLogHeader();
                WriteLog("Default Template : {0}".FormatWith(App.config.templateFolder));
            }
        }

        public void SetProcessID(string processID)
        {
            ProcessID = processID;
        }

        public void WriteLog(string logMsg)
        {
            // The lock keeps lastMessage, logID and the write order consistent across threads.
            lock (App.lockLogger)
            {
                lastMessage = logMsg;
                logID++;
                // Produces "@<timestamp> #<id> = <message>" plus CRLF. For example, a third call
                // with "x" writes "#3 = x".
                logMsg = String.Format("@{0} #{1} = {2}\r\n", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), logID, logMsg);

                WriteFile(logMsg);
            }
        }

        public async void DisplayLog(string logMsg)
        {
            MessageBox.Show(logMsg, "Information", MessageBoxButton.OK, MessageBoxImage.Information);
            WriteLog(logMsg);
        }

        public void StartLogHeader()
        {            
            string logMsg = "===========================================================\r\n";
            logMsg += String.Format("STARTING NEW INSTANCE : {0}\r\n", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            logMsg += "===========================================================\r\n\r\n";

            // Checking log file size, archive if file is too big
            FileInfo fInfo = new FileInfo(logFile);
            // Archives only when all three conditions hold. For example, a limit of 1000000 with a
            // 1200000-byte file moves the file to a name stamped to the minute.
            if ((fInfo.Exists) && (logFileSize > 0) && (fInfo.Length > logFileSize))
            {
                string archiveFileName = System.IO.Path.Combine(App.config.envPathLogs, string.Format("log_{0}.txt", DateTime.Now.ToString("yyyyMMdd_HHmm")));
                fInfo.MoveTo(archiveFileName);    
            }

            // Sent through WriteFile, so the banner follows the same cache, TextBox and file rules
            // as messages.
            WriteFile(logMsg);
        }

        private void WriteFile(string logMsg)
        {
            try
            {
                if (cacheMode)
                {
                    cachedLog.Append(logMsg);
                }
                else
                {
                    if (logBox != null)
                    {
                        // Queues the TextBox update on the UI thread at Background priority, so
                        // worker-thread callers neither block nor touch the control directly.
                        Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                        {
                            App.logWriter.logBox.Text += logMsg;
                        }), DispatcherPriority.Background, null);
                    }

                    if (App.config.logMessage)
                    {
                        File.AppendAllText(logFile, logMsg);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Writes the text as given, with no timestamp, id, lock, TextBox or cache.
        /// </summary>
        public void WriteFileOnly(string logMsg)
        {
            try
            {
                if (App.config.logMessage)
                {
                    File.AppendAllText(logFile, logMsg);
                }
            }
            catch (Exception)
            {
            }
        }
        
        public void LogException(string errorMsg, Exception ex)
        {
            // The inner-exception part is empty when there is none.
            string error = "{0}\r\nException Message : {1}\r\nInner Exception : {2}\r\nException Source : {3}\r\nStack Trace :\r\n{4}".FormatWith(errorMsg, ex.Message, ex.InnerException != null ? ex.InnerException.Message : "", ex.Source, ex.StackTrace);
            WriteLog(error);
        }
    }
}
