/*
 * Plays a video from a path or URL string, with play and stop buttons and a slider that seeks in
 * milliseconds. Setting Source starts loading and playing. When the media opens, the slider's
 * maximum is set to the duration in milliseconds and playback pauses with scrubbing on, so moving
 * the slider updates the shown frame. Errors in the button and open handlers are logged rather
 * than thrown.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace KaraokeShell
{
    /// <summary>
    /// Interaction logic for ucEntityVideo.xaml
    /// </summary>
    public partial class ucEntityVideo : UserControl
    {
        public string Source
        {
            get
            {
                return source;
            }

            set
            {
                source = value;
                // Null or whitespace clears the player and leaves the background as it is. Any
                // other string must parse as an absolute URI, or the setter throws.
                this.mediaElement.Source = string.IsNullOrWhiteSpace(source) ? null : new Uri(source);
                if (!string.IsNullOrWhiteSpace(source))
                {
                    this.Background = System.Windows.Media.Brushes.Transparent;
                    this.mediaElement.Play();
                }
            }
        }

        private string source = string.Empty;
        public ucEntityVideo()
        {
            InitializeComponent();
        }

        private void btnPlay_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.mediaElement.Play();
            }
            catch (Exception ex)
            {
                App.WriteLog("Media play error : {0}".FormatWith(ex.Message));
            }
        }
        private void btnStop_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.mediaElement.Stop();
            }
            catch (Exception ex)
            {
                App.WriteLog("Media play error : {0}".FormatWith(ex.Message));
            }
        }

        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Slider values are milliseconds; for example, 90500 seeks to 1 min 30.5 s. The int
            // cast drops any fraction.
            int SliderValue = (int)this.mediaSlider.Value;
            // Overloaded constructor takes the arguments days, hours, minutes, seconds, miniseconds.
            // Create a TimeSpan with miliseconds equal to the slider value.
            TimeSpan ts = new TimeSpan(0, 0, 0, 0, SliderValue);
            this.mediaElement.Position = ts;
        }

        private void mediaElement_MediaOpened(object sender, RoutedEventArgs e)
        {
            try
            {
                this.mediaElement.ScrubbingEnabled = true;
                // Change the Maximum value of the MediaSlider.
                // When the media starts the slider maximun will be the total milisec of the movie/song.
                this.mediaSlider.Maximum = this.mediaElement.NaturalDuration.TimeSpan.TotalMilliseconds;
                // If NaturalDuration has no TimeSpan, the line above throws, the catch logs it and
                // this pause is skipped, so playback goes on.
                this.mediaElement.Pause();
            }
            catch (Exception ex)
            {
                App.WriteLog("Media play error : {0}".FormatWith(ex.Message));
            }
        }
    }
}
