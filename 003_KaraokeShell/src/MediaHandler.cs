using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Threading;

namespace KaraokeShell
{
    public class MediaHandler
    {
        // Handle the media player to execute
        public PlayerVM player = new PlayerVM();

        public bool HandlerLocated = false;     // the handler is been located

        private string compiledParams = string.Empty;
        private string compiledBatch = string.Empty;
        private Process mediaPlayer;

        [DllImport("user32.dll")] 
        static extern bool ShowWindow(IntPtr hWnd, uint nCmdShow);
        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// Matches by numeric key or by name and copies the first hit into this.player. Returns
        /// false and logs the ID when nothing matches.
        /// </summary>
        public bool GetMediaHandler(string playerID)
        {
            HandlerLocated = false;

            // An empty ID returns false without logging.
            if (playerID.IsEmpty()) {
                return HandlerLocated;
            }

            long key = Converter.To<long>(playerID);
            foreach (PlayerVM player in App.mediaPlayers) {
                if (player.PlayerKey == key || player.Name == playerID) {
                    player.CopyTo(this.player);
                    HandlerLocated = true;
                    return HandlerLocated;
                }
            }

            App.logWriter.WriteLog(string.Format("Can not locate player : {0}", playerID));
            return HandlerLocated;
        }

        /// <summary>
        /// Returns the first player whose MediaTypes contains the file's extension, compared
        /// without case. The match is a substring test, so "MP" would match an entry of "MP3".
        /// </summary>
        public bool FindMediaHandler(string mediaFile)
        {
            HandlerLocated = false;

            // Get file extension
            string ext = Path.GetExtension(mediaFile).TrimStart(new char[] { '.' }).ToUpper();

            // If not a file but an URL then use the whole media file url as reference
            bool isPathCheck = true;
            if (mediaFile.IndexOf("://") > 0) {
                ext = mediaFile.ToUpper();
                isPathCheck = false;
            }

            // Track the entity
            foreach (PlayerVM player in App.mediaPlayers) {
                if (isPathCheck) {
                    // Match the file extension with player support media types for path type
                    if (player.MediaTypes.ToUpper().IndexOf(ext) <= -1) continue;

                    player.CopyTo(this.player);
                    HandlerLocated = true;
                    return HandlerLocated;
                } else {
                    // Contains media type with player support media types for url type
                    if (ext.IndexOf(player.MediaTypes.ToUpper()) > -1) {
                        player.CopyTo(this.player);
                        HandlerLocated = true;
                        return HandlerLocated;
                    }
                }
            }
            App.logWriter.WriteLog(string.Format("Can not locate player for file : {0}", mediaFile));
            return HandlerLocated;

        }

        /// <summary>
        /// Expands placeholders in a command template. Each {optional:(...)} block is expanded
        /// recursively and dropped if nothing in it changed, so optional arguments disappear when
        /// they have no value.
        /// </summary>
        public string CompileParams(string macroCommand, string fileName, MediaPlayerParamsVM playerParams)
        {

            string compiledLine = macroCommand;

            // Replace optional kyes
            var optionMatches = Regex.Matches(compiledLine, @"({optional:\()(((?!\)}).)*)(\)})", RegexOptions.IgnoreCase);
            foreach (Match item in optionMatches) {
                var key = item.Groups[2].Value;
                var val = CompileParams(key, fileName, playerParams);
                if (key != val) {
                    compiledLine = compiledLine.Replace(item.Value, val);
                }
                else {
                    compiledLine = compiledLine.Replace(item.Value, "");
                }
            }

            // Manipulate media type. A match evaluator inserts the names as text, so a '$' in
            // them is not read as a substitution token.
            compiledLine = Regex.Replace(compiledLine, "{file}", m => fileName, RegexOptions.IgnoreCase);
            compiledLine = Regex.Replace(compiledLine, "{namenoext}", m => Path.GetFileNameWithoutExtension(fileName), RegexOptions.IgnoreCase);
            compiledLine = Regex.Replace(compiledLine, "{fileext}", Path.GetExtension(fileName), RegexOptions.IgnoreCase);
            compiledLine = Regex.Replace(compiledLine, "{path}", m => Path.GetDirectoryName(fileName), RegexOptions.IgnoreCase);

            // BGVideo
            if (playerParams.BGMode == 1) {
                compiledLine = Regex.Replace(compiledLine, "{bgvideo}", playerParams.BGVideo, RegexOptions.IgnoreCase);
            }

            // BGImage
            if (playerParams.BGMode == 2) {
                compiledLine = Regex.Replace(compiledLine, "{bgimage}", playerParams.BGImage, RegexOptions.IgnoreCase);
            }

            // BGTheme
            if (playerParams.BGMode == 3) {
                compiledLine = Regex.Replace(compiledLine, "{bgtheme}", playerParams.BGTheme, RegexOptions.IgnoreCase);
            }

            // BGColor
            if (playerParams.BGMode == 4) {
                compiledLine = Regex.Replace(compiledLine, "{bgcolor}", playerParams.BGColor, RegexOptions.IgnoreCase);
            }

            return compiledLine;

        }

        /// <summary>
        /// Copies every file that shares the media file's base name (the media plus any sidecars)
        /// into the temp folder under a new GUID name. Returns the path of the copy with the
        /// original extension.
        /// </summary>
        public string CreateTempFiles(string paramFile)
        {

            string newFile, sourceFolder;
            string fileTitle, fileExt;

            // Create temporary file names in old path
            var gid = Guid.NewGuid();
            newFile = gid.ToString("N"); // it returns standard string format
            sourceFolder = Path.GetDirectoryName(paramFile); 
            fileTitle = Path.GetFileNameWithoutExtension(paramFile);
            fileExt = Path.GetExtension(paramFile);

            // Look for all files with same filename
            var orgFiles = Directory.GetFiles(sourceFolder, "{0}.*".FormatWith(fileTitle));

            // Copy again into the temporary directory
            var tempCopy = string.Empty;
            foreach (var s in orgFiles) {
                tempCopy = Path.Combine(App.config.envPathTemp, "{0}{1}".FormatWith(newFile, Path.GetExtension(s)));
                File.Copy(s, tempCopy);
                // Each copy is queued for later deletion through deleteFileList.
                App.config.deleteFileList.Add(tempCopy);
            }
            newFile = Path.Combine(App.config.envPathTemp, "{0}{1}".FormatWith(newFile, fileExt));

            return newFile;

        }

        /// <summary>
        /// Builds the command line, runs the optional pre-batch and then starts the player. Any
        /// exception is only logged, so the caller can receive null or the previous Process.
        /// </summary>
        public Process ExecHandler(LibraryVM library, MediaEntityVM entity, MediaPlayerParamsVM playerParams, bool isTesting = false)
        {
            try {

                // Locate the file to play
                string mediaFile = library.GetLibraryFilePath(entity.mediaPath);

                // Look to associated files and copy it to temp directory
                if (player.UseTempFile > 0) {
                    mediaFile = CreateTempFiles(mediaFile);
                }

                // Generate command line
                if (!string.IsNullOrWhiteSpace(mediaFile)) {
                    compiledParams = CompileParams(player.CommandLine, mediaFile, playerParams);
                    compiledBatch = CompileParams(player.BatchCommands, mediaFile, playerParams);
                    App.WriteLog(string.Format("Command line : {0} {1}\r\n", player.Path, compiledParams));
                }

                // Run batch script
                if ( (player.UseBatch > 0 ) && (!string.IsNullOrWhiteSpace(compiledBatch))) {
                    App.logWriter.WriteLog(string.Format("Batch script : {0}\r\n", compiledBatch));
                    // The batch file name is fixed, so each run overwrites it, and overlapping
                    // runs would share the same file.
                    var batFile = Path.Combine(App.config.envPathTemp, "prebatch.bat");
                    var enc = new System.Text.UTF8Encoding(false);
                    var sw = new StreamWriter(batFile, false, enc);
                    sw.Write(compiledBatch);
                    sw.Flush();
                    sw.Close();

                    var proc = new System.Diagnostics.Process();
                    proc.StartInfo.FileName = "cmd.exe";
                    // /U makes cmd write Unicode output. The batch file itself is UTF-8 without a
                    // BOM, so cmd does not see stray leading bytes.
                    proc.StartInfo.Arguments = string.Format("/U /c \"{0}\"", batFile);
                    proc.StartInfo.RedirectStandardOutput = true;
                    proc.StartInfo.RedirectStandardError = true;
                    proc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    proc.StartInfo.UseShellExecute = false;
                    proc.Start();
                    // Both outputs are read while the script runs, so a script that fills the pipe
                    // buffer is not left waiting on it while this waits for its exit.
                    var sr = proc.StandardOutput.ReadToEndAsync();
                    var er = proc.StandardError.ReadToEndAsync();
                    proc.WaitForExit();
                    App.WriteLog(string.Format("Pre batch process result :\r\n{0}", sr.Result));

                    var st = er.Result;
                    if (!string.IsNullOrWhiteSpace(st)) {
                        App.WriteLog(string.Format("Pre batch process error  :\r\n{0}", st));
                    }

                }

                mediaPlayer = new Process();
                mediaPlayer.StartInfo.FileName = player.Path;
                mediaPlayer.StartInfo.Arguments = compiledParams;
                mediaPlayer.StartInfo.WindowStyle = player.StartMaximized > 0 ? ProcessWindowStyle.Maximized : ProcessWindowStyle.Normal;

                // StartDelay is in seconds. For example, 3 sleeps the calling thread for 3000 ms
                // before restoring the minimized window.
                if (player.StartDelay <= 0) {
                    mediaPlayer.Start();
                }
                else {
                    // Delayed start can avoid to messing it up with other running processes.
                    // Minimized, not hidden: MainWindowHandle finds only visible windows.
                    mediaPlayer.StartInfo.WindowStyle = ProcessWindowStyle.Minimized;
                    mediaPlayer.Start();
                    Thread.Sleep(player.StartDelay * 1000);
                    // 1 is SW_SHOWNORMAL. MainWindowHandle can still be zero if the player has not
                    // yet created its window.
                    ShowWindow(mediaPlayer.MainWindowHandle, 1); //restore
                }

                // Bring it to front
                SetForegroundWindow(mediaPlayer.MainWindowHandle);

            } catch (Exception ex) {
                App.WriteLog(string.Format("Media player : {0}, Params: {1}, execute error : {2}, ", player.Name, player.CommandLine, ex.Message));
            }

            return mediaPlayer;
        }


        /// <summary>
        /// Passes the whole string as FileName through the shell, so it must name a single file or
        /// URL with no arguments.
        /// </summary>
        public static void ShellExec(string commandLine)
        {

            var proc = new System.Diagnostics.Process();
            proc.StartInfo.UseShellExecute = true;
            proc.StartInfo.FileName = commandLine;
            proc.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
            proc.Start();

        }

    }
}
