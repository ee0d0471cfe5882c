/*
 * Plays karaoke from a WPF window: a .cdg file, or a .zip unpacked into a Temp folder beside the
 * executable, is loaded into a CDGProcessor while its audio plays in oMedia. Audio and picture are
 * joined through MediaOpened, which starts the processor's render timer reading oMedia's position.
 * Started with arguments, the window goes on only when Utils.CalledFromKS returns true; it takes
 * the file from -p and transparency from -t or -f, fills the screen above other windows and plays
 * at once. In that batch mode errors go to the console and the window closes when the audio ends
 * or fails; Escape closes it in either mode.
 */
using System;
using Microsoft.Win32;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows;
using System.IO;
using Ionic.Zip;
using System.Diagnostics;
using System.Reflection;

namespace CDGPlayer
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Reused for every song; btnPlay_Click closes its file before each new load.
        /// </summary>
        CDGProcessor cdgParser = new CDGProcessor();
        string cdgFile = string.Empty;
        string mp3File = string.Empty;
        string tempPath = string.Empty;

        public MainWindow()
        {
            InitializeComponent();

            // The extraction folder sits beside the executable and is created when missing.
            tempPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            tempPath = Path.Combine(tempPath, "Temp");
            if (!Directory.Exists(tempPath))
            {
                Directory.CreateDirectory(tempPath);
            }

            // -t and -f need a transparent window, which can only be set before it is shown.
            if (Array.Exists(Environment.GetCommandLineArgs(), a => a.ToUpper().StartsWith("-T") || a.ToUpper().StartsWith("-F")))
            {
                this.WindowStyle = WindowStyle.None;
                this.AllowsTransparency = true;
                this.Background = System.Windows.Media.Brushes.Transparent;
            }
        }

        private void DeleteTempFiles()
        {
            try
            {
                DirectoryInfo di = new DirectoryInfo(tempPath);
                foreach (FileInfo file in di.GetFiles())
                {
                    file.Delete(); 
                }
            }
            catch(Exception ex)
            {
                Console.WriteLine(string.Format("Delete temp files error : {0}", ex.Message));
            }
        }

        /// <summary>
        /// Resolves the entry against the temp folder and accepts it only if the full path stays
        /// inside; the appended separator keeps a sibling such as a folder named Temp2 from
        /// matching. Example: an entry named ../song.mp3 resolves outside and returns false.
        /// </summary>
        private bool IsInsideTempPath(string entryName)
        {
            string basePath = Path.GetFullPath(tempPath);
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                basePath += Path.DirectorySeparatorChar;
            }
            string targetPath = Path.GetFullPath(Path.Combine(tempPath, entryName));
            return targetPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        private void btnPlay_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Clearing first keeps files from an earlier bundle out of this one. The previous
                // song's media and CDG file are released first so their files can be deleted. Only
                // top-level files are deleted, and errors are only logged.
                oMedia.Close();
                cdgParser.CloseFile();
                DeleteTempFiles();
                if (Path.GetExtension(txtCDGFile.Text).ToUpper() == ".ZIP")
                {
                    //Read the ZIP file
                    using (ZipFile zipFile = ZipFile.Read(txtCDGFile.Text))
                    {
                        foreach (ZipEntry zEntry in zipFile)
                        {
                            // Entries that would land outside the temp folder are neither recorded
                            // nor extracted.
                            if (!IsInsideTempPath(zEntry.FileName))
                            {
                                continue;
                            }
                            // If several entries match, the last CDG and the last MP3 or WAV
                            // listed win; entries of every other type are still extracted.
                            switch (Path.GetExtension(zEntry.FileName).ToUpper())
                            {
                                case ".CDG":
                                    cdgFile = Path.Combine(tempPath, zEntry.FileName);
                                    break;
                                case ".MP3":
                                case ".WAV":
                                    mp3File = Path.Combine(tempPath, zEntry.FileName);
                                    break;
                            }
                            zEntry.Extract(tempPath, ExtractExistingFileAction.OverwriteSilently);
                        }
                    }
                }
                else
                {
                    // for CDG file, should have the same audio file with
                    // associated filename with CDG file and different file extension.
                    cdgFile = txtCDGFile.Text;
                    mp3File = Path.Combine(Path.GetDirectoryName(cdgFile), Path.GetFileNameWithoutExtension(cdgFile) + ".mp3");
                }

                // The flags are copied after LoadFile because it resets the transparency setting.
                // A load that fails without an error message, such as a file shorter than one
                // packet, shows nothing.
                if (cdgParser.LoadFile(cdgFile))
                {
                    cdgParser.m_bIsTransparent = isTransparent;
                    cdgParser.m_bForceTransparent = forceTransparent;
                    
                    oMedia.Source = new Uri(mp3File);
                    // Manual behaviour lets the Play call start the audio; rendering begins later
                    // in oMedia_MediaOpened.
                    oMedia.LoadedBehavior = MediaState.Manual;
                    oMedia.Play();
                }
                else if (!string.IsNullOrWhiteSpace(cdgParser.m_strLastErrorMessage))
                {
                    ShowError(cdgParser.m_strLastErrorMessage);
                }

            }
            catch (Exception ex)
            {
                ShowError(string.Format("Media play error : {0}", ex.Message));
            }
        }

        /// <summary>
        /// Set only for a command-line start; batchMode makes ShowError and the media end handlers
        /// close the window.
        /// </summary>
        bool batchMode = false;
        bool forceTransparent = false;
        bool isTransparent = false;
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            string[] args = Environment.GetCommandLineArgs();
            if (args.Length > 1)
            {
                // Any argument at all requires this check to pass, or the window closes.
                if (!Utils.CalledFromKS())
                {
                    this.Close();
                    return;
                }

                string param="";
                string filePath = "";
                foreach (var a in args)
                {   // -P"file"   -t  -f
                    // Every argument, including the program path, is matched on its first two
                    // characters without regard to case; a shorter one matches none. The path
                    // follows -p directly, with quotes and spaces trimmed, e.g. -p"song.zip".
                    param = a.Length < 2 ? a : a.Substring(0, 2).ToUpper();
                    switch (param)
                    {
                        case "-P":
                            filePath = a.Substring(2);
                            filePath = filePath.Trim(new []{'\'', '"', ' '});
                            break;
                        case "-T":
                            isTransparent = true;
                            break;
                        case "-F":
                            forceTransparent = true;
                            break;
                    }
                }

                // Without a -p path the usage line is printed and the window closes.
                if (string.IsNullOrWhiteSpace(filePath))
                {
                    Console.WriteLine("cdgplayer.exe -p{Path} [-t/-f]");
                    this.Close();
                    return;
                }

                // Collapses grid row row1, hides the cursor and fills the screen above other
                // windows before playing the given file.
                row1.Height = new GridLength(0.0);
                txtCDGFile.Text = filePath;
                this.Cursor = Cursors.None;
                this.WindowStyle = WindowStyle.None;
                this.WindowState = WindowState.Maximized;
                this.Topmost = true;
                this.batchMode = true;
                // The handler uses neither its sender nor its event arguments, so null is passed.
                btnPlay_Click(null, null);
            }
        }

        private void btnOpen_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openDlg = new OpenFileDialog();
            openDlg.DefaultExt = "*.cdg";
            openDlg.Filter = "CDG Files (.cdg)|*.cdg|Zipped CDG (.zip)|*.zip";
            if (openDlg.ShowDialog(this) == true)
            {
                txtCDGFile.Text = openDlg.FileName;
            }
        }

        private void Hyperlink_Click_1(object sender, RoutedEventArgs e)
        {
            Process.Start((sender as System.Windows.Documents.Hyperlink).NavigateUri.ToString());
        }

        private void oMedia_MediaOpened(object sender, RoutedEventArgs e)
        {
            // Rendering starts only once the audio is open, so each tick reads oMedia.Position of
            // the playing track, every 100 ms.
            cdgParser.StartRender(100, ref this.imageArea, ref this.oMedia);            
        }

        private void Window_PreviewKeyDown_1(object sender, KeyEventArgs e)
        {
            // Escape is consumed and closes the window; every other key stays unhandled for normal
            // processing.
            if (e.Key == Key.Escape)
            {
                e.Handled = true;
                this.Close();
                return;
            }
            e.Handled = false;
        }

        private void oMedia_MediaEnded(object sender, RoutedEventArgs e)
        {
            if (batchMode)
            {
                this.Close();
            }
        }

        /// <summary>
        /// In batch mode the message goes to the console and the window closes instead of showing a
        /// dialog.
        /// </summary>
        private void ShowError(string errorMessage)
        {
            if (batchMode)
            {
                Console.WriteLine(errorMessage);
                this.Close();
            }
            else
            {
                MessageBox.Show(errorMessage, "Video Player", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void oMedia_MediaFailed(object sender, ExceptionRoutedEventArgs e)
        {
            ShowError(string.Format("Media failed to play : {0}", e.ErrorException.Message));
            if (batchMode)
            {
                this.Close();
            }
        }
    }
}
