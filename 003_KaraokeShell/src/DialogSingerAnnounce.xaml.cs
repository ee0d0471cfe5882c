/*
 * Shows the announcement for the next singer in a queue entry. The background comes from config as
 * a looping video, an image, a generated HTML page or a solid colour. The singer's picture and
 * name and an outlined, animated song title sit in front of it. InitAnnounce is called for each
 * announcement on the same window: the style setup runs once, guarded by isInitialized, while the
 * singer values and the countdown are set on every call. The window closes on Escape, when the
 * song title animation ends, or, in HTML mode, when a timer calls
 * App.queueHandler.CloseAnnounceWindow. The Closing handler cancels the close and hides the window
 * so it can be shown again.
 */
using System;
using System.Configuration;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Text.RegularExpressions;
using System.IO;
using System.Text;
using System.Timers;

namespace KaraokeShell
{
    /// <summary>
    /// Interaction logic for DialogSingerAnnounce.xaml
    /// </summary>
    public partial class DialogSingerAnnounce : Window
    {
        /// <summary>
        /// Set after the first pass through the style block. Later calls skip loading the video or
        /// image background and reuse the existing brush and song title control.
        /// </summary>
        public bool isInitialized = false;
        public DialogSingerAnnounce()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Holds the trimmed, upper-case config value. StartTimer compares it with "HTML PAGE" to
        /// choose how the window is closed.
        /// </summary>
        public string backgroundMode = string.Empty;
        /// <summary>
        /// Stays null until the first close. After that it holds the DialogResult copied in the
        /// Closing handler.
        /// </summary>
        public bool? closeResult = null;

        /// <summary>
        /// A single control is reused for every announcement. It is added to runSongName once, and
        /// its TextPlayed handler closes the window.
        /// </summary>
        public OutlinedText songName = new OutlinedText();


        /// <summary>
        /// Returns false when the configured background file is missing or any step throws; errors
        /// are logged, not rethrown. Only the HTML page mode returns before the singer fields are
        /// set; it starts its timer first.
        /// </summary>
        public bool InitAnnounce( QueueEntity queueRequest)
        {
              
            bool isSuccess=true;

            try
            {
                // Defaults to "Video". Because of ToUpper and Trim, a value such as " html page "
                // matches the "HTML PAGE" case. Any unrecognised value falls through to the solid
                // colour default.
                backgroundMode = App.config.GetConfig("/Configuration/Announcing/Background/BackgroundMode", "Video").ToUpper();
                backgroundMode = backgroundMode.Trim();

                switch (backgroundMode)
                {
                    case "VIDEO":
                        if (!isInitialized)
                        {
                            string bgVideo = App.config.LocateRunTimeFile(App.config.GetConfig("/Configuration/Announcing/Background/BackgroundVideo", ""));
                            if (File.Exists(bgVideo))
                            {
                                // The MediaPlayer is painted through a VideoDrawing inside a
                                // DrawingBrush that is sized to the screen work area, so the video
                                // fills the window background.
                                System.Windows.Media.MediaPlayer mp = new System.Windows.Media.MediaPlayer();
                                mp.Open(new Uri(bgVideo));

                                var drawingVideo = new VideoDrawing();

                                drawingVideo.Player = mp;
                                drawingVideo.Rect = new Rect(0, 0, SystemParameters.WorkArea.Width, SystemParameters.WorkArea.Height);

                                DrawingBrush bgDrawingBrush = new DrawingBrush(drawingVideo);

                                this.Background = bgDrawingBrush;
                                // Rewinds to zero and plays again when the video ends, so the
                                // background loops for as long as the window exists.
                                mp.MediaEnded += (s, e) =>
                                {
                                    mp.Position = TimeSpan.Zero;
                                    mp.Play();
                                };                                
                                
                                mp.Play();

                            }
                            else
                            {
                                App.logWriter.WriteLog("Announce screen background video file does not exists, File : {0}".FormatWith(bgVideo));
                                return false;
                            }




                        }
                        break;

                    case "IMAGE":
                        if (!isInitialized)
                        {
                            string bgImageFile = App.config.LocateRunTimeFile(App.config.GetConfig("/Configuration/Announcing/Background/BackgroundImage", ""));
                            if (File.Exists(bgImageFile))
                            {
                                ImageBrush bgImageBrush = new ImageBrush();
                                bgImageBrush.ImageSource = Graphics.LoadBitmap(bgImageFile);
                                this.Background = bgImageBrush;
                            }
                            else
                            {
                                App.logWriter.WriteLog("Announce screen background image file does not exists, File : {0}".FormatWith(bgImageFile));
                                return false;
                            }

                        }
                        break;

                    case "HTML PAGE":
                        // This case has no isInitialized guard, because the page carries the
                        // singer's data and must be rebuilt for every announcement.
                        string bgPageFile = App.config.LocateRunTimeFile(App.config.GetConfig("/Configuration/Announcing/Background/BackgroundPage", ""));
                        if (File.Exists(bgPageFile))
                        {
                            string backgroundPageBody = File.ReadAllText(bgPageFile);
                            // Only {SingerPicture} matches case-sensitively; the other
                            // placeholders ignore case. Replacement values are inserted through a
                            // match evaluator, so a '$' in a name is kept as text.
                            backgroundPageBody = Regex.Replace(backgroundPageBody, "{SingerPicture}", m => queueRequest.singer.GetPicture(true));
                            backgroundPageBody = Regex.Replace(backgroundPageBody, "{SINGERNAME}", m => queueRequest.singer.name, RegexOptions.IgnoreCase);
                            backgroundPageBody = Regex.Replace(backgroundPageBody, "{SONGNAME}", m => queueRequest.entity.mediaName, RegexOptions.IgnoreCase);
                            backgroundPageBody = Regex.Replace(backgroundPageBody, "{ARTISTNAME}", m => queueRequest.entity.artistName, RegexOptions.IgnoreCase);

                            // Every announcement overwrites the same file in the temp folder, and
                            // the browser then navigates to it as a file URI.
                            string backgroundPageFile = System.IO.Path.Combine(App.config.envPathTemp, "announcepage.html");
                            File.WriteAllText(backgroundPageFile, backgroundPageBody, System.Text.Encoding.UTF8);

                            // Hides the native labels so they do not draw over the web page.
                            stackPanel.Visibility = Visibility.Hidden;

                            webBrowser.Visibility = Visibility.Visible;
                            webBrowser.Navigate(new Uri(backgroundPageFile));
                            StartTimer();
                            return true;
                        }
                        else
                        {
                            App.logWriter.WriteLog("Announce screen background web page file does not exists, File : {0}".FormatWith(bgPageFile));
                            return false;
                        }

                    default:

                        // Defaults to "Black". ColorConverter accepts colour names or hex strings,
                        // and an unparsable value throws into the catch below, which sets
                        // isSuccess to false.
                        string colorBackground = App.config.GetConfig("/Configuration/Announcing/Background/BackgroundColor", "Black");
                        this.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(colorBackground));
                        break;

                }



            }
            catch (Exception ex)
            {
                isSuccess = false;
                App.logWriter.LogException("Announce screen background set error", ex);
            }

            // Runs even if the background step threw. The singer fields are still filled in, but
            // the method then returns false.
            try
            {
                if (!isInitialized)
                {

                    lblWelcome.Content = App.config.GetConfig("/Configuration/Announcing/WelcomeMessage/Text", "");
                    lblWelcome.FontFamily = new FontFamily(App.config.GetConfig("/Configuration/Announcing/WelcomeMessage/TextFont", "Arial"));
                    lblWelcome.FontSize = App.config.GetConfigInt("/Configuration/Announcing/WelcomeMessage/TextSize");

                    int imageHeight = App.config.GetConfigInt("/Configuration/Announcing/Singer/PictureHeight");
                    // A PictureHeight of zero or less hides both the picture and its border. An
                    // empty border colour gives a zero-thickness border instead of a brush.
                    if (imageHeight > 0)
                    {
                        imgSingerImage.Height = imageHeight;

                        string brdColor = App.config.GetConfig("/Configuration/Announcing/Singer/PictureBorderColor", "");
                        if (brdColor.IsEmpty())
                        {
                            brdImageBorder.BorderThickness = new Thickness(0);
                        }
                        else
                        {
                            brdImageBorder.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(brdColor));
                        }
                    }
                    else
                    {
                        imgSingerImage.Visibility = Visibility.Hidden;
                        brdImageBorder.Visibility = Visibility.Hidden;
                    }

                    lblSingerName.FontFamily = new FontFamily(App.config.GetConfig("/Configuration/Announcing/Singer/TextFont", "Arial"));
                    lblSingerName.FontSize = App.config.GetConfigInt("/Configuration/Announcing/Singer/TextSize");
                    lblSingerName.FontWeight = FontWeights.Bold;
                    lblSingerName.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(App.config.GetConfig("/Configuration/Announcing/Singer/TextColor", "White")));


                    songName.FontFamily = new FontFamily(App.config.GetConfig("/Configuration/Announcing/SongName/TextFont", "Arial"));
                    songName.FontSize = App.config.GetConfigInt("/Configuration/Announcing/SongName/TextSize");

                    songName.FillColor = (Color)ColorConverter.ConvertFromString(App.config.GetConfig("/Configuration/Announcing/SongName/TextColor", "White"));
                    songName.PlayColor = (Color)ColorConverter.ConvertFromString(App.config.GetConfig("/Configuration/Announcing/SongName/PlayColor", "Blue"));
                    songName.Stroke = new SolidColorBrush((Color)ColorConverter.ConvertFromString(App.config.GetConfig("/Configuration/Announcing/SongName/BorderColor", "Orange")));
                    songName.StrokeThickness = 1;
                    songName.TextWrapping = TextWrapping.Wrap;

                    // This handler is attached only once, because the block runs only on the first
                    // call. StartTimer starts the animation that leads to TextPlayed. Closing with
                    // DialogResult true ends up in the Closing handler, which hides the window.
                    songName.TextPlayed += (s) =>
                    {
                        if (this != null)
                        {
                            try
                            {
                                DialogResult = true;
                                this.Close();
                            }
                            catch (Exception ex)
                            {
                                App.logWriter.WriteLog("Announce screen timer finished, closing window failed  : {0}".FormatWith(ex.Message));
                            }
                        }
                    };
                    this.runSongName.Inlines.Add(songName);
                }

                // Set before the per-singer values, so a later call goes straight to them even if
                // this call throws below.
                isInitialized = true;

                lblSingerName.Content = queueRequest.singer.name;
                imgSingerImage.Source = Graphics.LoadBitmap(queueRequest.singer.GetPicture(false));
                // For example, mediaName "Song" with artistName "Artist" displays "Song - Artist".
                // An empty artist displays just "Song".
                if (queueRequest.entity.artistName.IsEmpty())
                {
                    songName.Text = queueRequest.entity.mediaName;
                }
                else
                {
                    songName.Text = queueRequest.entity.mediaName + " - " + queueRequest.entity.artistName;
                }

                // Restarted on every call, so each announcement gets its own countdown and sound.
                StartTimer();

            }
            catch (Exception ex)
            {
                isSuccess = false;
                App.logWriter.LogException("Announce screen properties set error", ex);
            }

            return isSuccess;
        }


        /// <summary>
        /// Escape closes with DialogResult true, the same result the countdown gives. Other keys
        /// are left unhandled so the window's controls still receive them.
        /// </summary>
        private void wndSingerAnnounce_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Escape)
            {
                e.Handled = true;
                DialogResult = true;
                this.Close();
            }
            else
            {
                e.Handled = false;
            }

        }

        private void StartTimer()
        {
            try
            {
                // Outside HTML mode the song title animation acts as the countdown. For example,
                // CountDown 5 runs it for 5000 ms. A value of zero or less starts no animation, so
                // the window stays until Escape.
                if (backgroundMode != "HTML PAGE")
                {

                    int countDown = App.config.GetConfigInt("/Configuration/Announcing/CountDown");
                    if (countDown > 0)
                    {
                        this.songName.StartAnimation(countDown * 1000); // close after this count down
                    }

                    string sound = App.config.GetConfig("/Configuration/Announcing/Sound", "");
                    string soundFile = App.config.LocateRunTimeFile(sound);

                    // The sound plays only if the located file exists. A missing or blank setting
                    // is skipped silently.
                    if (File.Exists(soundFile))
                    {
                        announceSoundPlayer.Source = new Uri(soundFile);
                        announceSoundPlayer.Volume = App.config.GetSoundVolume();
                        announceSoundPlayer.Play();
                    }
                }
                else
                {
                    int countDown = App.config.GetConfigInt("/Configuration/Announcing/CountDown");
                    if (countDown>0)
                    {
                        // AutoReset false makes this timer fire once. System.Timers.Timer raises
                        // Elapsed on a thread-pool thread, not the UI thread, so
                        // CloseAnnounceWindow is called from that thread.
                        System.Timers.Timer dt = new System.Timers.Timer(countDown*1000);
                        dt.AutoReset = false;
                        dt.Elapsed += (s, e) =>
                        {
                            App.queueHandler.CloseAnnounceWindow(true);
                        };
                        dt.Enabled = true;
                    }

                }

            }
            catch (Exception ex)
            {
                App.logWriter.WriteLog("Announce screen error : {0}".FormatWith(ex.Message));
            }
        }

        private void wndSingerAnnounce_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = true; //we cancel the actual window closing to preserve it. for further usage
            closeResult = DialogResult; //a cancelled close resets DialogResult, so ShowAnnounceWindow reads this; a second Close() would overwrite it

            // Only a false result fades the main window back in. A true or null result does not
            // fade it in here.
            if (DialogResult == false)
            {
                App.MainWindowFadeIn();
            }

            this.Hide();
        }
    }
}
