/*
 * Runs an external lyrics-downloader program and captures the lyrics it produces. CompileParams
 * fills the {Artist} and {Song} placeholders of commandParam with quote-escaped values.
 * ExecDownloader starts handlerPath with those arguments and reads the lyrics from standard output
 * or from resultFile, depending on resultConsole. DownloadLyrics wraps a run and stores the result
 * in the media library. The public fields are configuration that must be set before a run, and
 * resultLyric holds the last run's output.
 */
using System;
using System.IO;
using System.Windows;
using System.Diagnostics;
using System.Web;
using System.Text.RegularExpressions;

namespace KaraokeShell
{
    public class LyricDownloaders
    {
        public string downloaderName = "";
        public string handlerPath = "";
        public string commandParam = "";
        public bool resultConsole = false;
        public bool isTestMode = false;
        public string resultFile = "";
        public string resultLyric = "";
        private string compiledParams = "";
        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "ShowWindow")]
        private static extern bool ShowWindow(IntPtr hWnd, UInt32 nCmdShow); 
        [System.Runtime.InteropServices.DllImportAttribute("user32.dll", EntryPoint = "SetForegroundWindow")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);
        private Process lyricHandler;

        /// <summary>
        /// Resets the configuration fields; isTestMode and resultLyric are left as they are.
        /// </summary>
        public void Empty()
        {
            downloaderName = "";
            handlerPath = "";
            commandParam = "";
            resultConsole = false;
            resultFile = "";
            compiledParams = "";
        }
        private static string EscapeArgument(string value)
        {
            if (value == null)
            {
                return "";
            }
            // Doubles any backslashes that come before a double quote and escapes the quote,
            // following the Windows command-line parsing rule; e.g. AC"DC becomes AC\"DC, and a\"b
            // becomes a\\\"b.
            return Regex.Replace(value, "(\\\\*)\"", "$1$1\\\"");
        }
        public string CompileParams (string artistName, string songName)
        {
            string rst = commandParam;

            // A match evaluator is used so a $ in a name is not read as a substitution pattern;
            // matching ignores case, so {artist} is replaced too.
            rst = Regex.Replace(rst, "{Artist}", m => EscapeArgument(artistName), RegexOptions.IgnoreCase);
            rst = Regex.Replace(rst, "{Song}", m => EscapeArgument(songName), RegexOptions.IgnoreCase);

            return rst;
        }
        public bool ExecDownloader(string artistName, string songName)
        {
            bool rst = false;
            bool started = false;

            resultLyric = "";
            try
            {
                compiledParams = CompileParams(artistName, songName);
                if (isTestMode)
                {
                    App.logWriter.WriteLog(String.Format("Command line : {0}\r\n", compiledParams));
                }
                lyricHandler = new Process();

                lyricHandler.StartInfo.UseShellExecute = false;
                lyricHandler.StartInfo.FileName = handlerPath;
                lyricHandler.StartInfo.WorkingDirectory = Path.GetDirectoryName(handlerPath);
                lyricHandler.StartInfo.Arguments = compiledParams;
                // The window is hidden normally; test mode shows it so the handler's behaviour can
                // be watched.
                lyricHandler.StartInfo.WindowStyle = (isTestMode ? System.Diagnostics.ProcessWindowStyle.Normal : System.Diagnostics.ProcessWindowStyle.Hidden);

                if (resultConsole)
                {
                    lyricHandler.StartInfo.RedirectStandardOutput = true;
                    started = lyricHandler.Start();
                    // Output is read to the end before waiting, so a full pipe buffer cannot block
                    // the child while this side waits for it to exit.
                    resultLyric = lyricHandler.StandardOutput.ReadToEnd();
                    // If the handler is still running after 10 seconds, reading ExitCode throws;
                    // the catch logs it and the finally kills the process.
                    lyricHandler.WaitForExit(10000);
                    rst = (lyricHandler.ExitCode == 0);
                }
                else 
                {
                    // A resultFile with no directory is resolved against the handler's directory,
                    // e.g. out.txt with tools\h.exe gives tools\out.txt.
                    string strPath = Path.GetDirectoryName(resultFile);
                    if (String.IsNullOrWhiteSpace(strPath))
                    {
                        strPath = Path.GetDirectoryName(handlerPath);
                    }
                    strPath = Path.Combine(strPath, Path.GetFileName(resultFile));
                    // Deleting any old file first ensures that a file read afterwards was written
                    // by this run.
                    if (File.Exists(strPath))
                    {
                        File.Delete(strPath);
                    }
                    started = lyricHandler.Start();
                    lyricHandler.WaitForExit(10000);
                    rst = (lyricHandler.ExitCode == 0);
                    if (File.Exists(strPath))
                    {
                        resultLyric = File.ReadAllText(strPath);
                    }
                    else 
                    {
                        // A zero exit code without a result file still counts as failure.
                        rst = false;

                        App.logWriter.WriteLog(String.Format("Lyric Downloader : {0}, Params: {1}, did not create result file: {2}, ", downloaderName, compiledParams, strPath));
                    }
                }
            }
            catch (Exception e)
            {

                App.logWriter.WriteLog(String.Format("Lyric Downloader : {0}, Params: {1}, execute error : {2}, ", downloaderName, compiledParams, e.Message));
            }
            finally
            {
                // HasExited throws for a process that never started, e.g. on a wrong handler path.
                if (started && !lyricHandler.HasExited)
                {
                    lyricHandler.Kill();
                }
                // Null only when the failure came before the first Process was created.
                if (lyricHandler != null)
                {
                    lyricHandler.Dispose();
                }
            }
            return rst;
        }
        /// <summary>
        /// Returns whether the downloader run succeeded. entityPath is used only in log text.
        /// Lyrics are stored only after a successful run outside test mode.
        /// </summary>
        public bool DownloadLyrics(Int64 entityKey, String entityPath, string artistName, string songName)
        {
            App.logWriter.WriteLog(String.Format("Downloading {0} ... ", entityPath));
            bool rst = ExecDownloader(artistName, songName);
            if (rst)
            {
                if (!isTestMode)
                {
                    App.mediaLibrary.UpdateLyrics(entityKey, resultLyric);
                }
                App.logWriter.WriteLog("Downloaded!");
            }

            return rst;
        }
    }
}
