/*
 * Runs a reusable scoring window for a finished singer: it shows the singer, the song and a vote
 * list, then produces a final score from 0 to 100. InitVote reads the styling from configuration
 * only on its first call, resets the per-song state on every call, and then either plays an intro
 * storyboard or goes straight to the scoring step. That step either generates random scores,
 * through a one-second timer that posts each entry back to the UI thread, or opens the vote and
 * runs a countdown. Votes added through AddScore feed CalculateScore, which averages them, shows
 * the result and may start a timer to close the window. Closing is turned into Hide, so the same
 * instance is used again for the next song.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using System.IO;
using System.Windows.Threading;
using System.Timers;

namespace KaraokeShell
{
    public partial class DialogSingerVote : Window
    {
        /// <summary>
        /// Guards the configuration block in InitVote, so backgrounds, fonts and sound sources are
        /// loaded only once for the window's lifetime.
        /// </summary>
        public bool isInitialized = false;
        /// <summary>
        /// Set by Escape and cleared by InitVote. CalculateScore and the random-score timer check
        /// it, so no score is produced after a cancel.
        /// </summary>
        public bool isCanceled = false;
        public bool voteSound = false;
        public bool finalSound = false;
        /// <summary>
        /// True while RandomScore is driving the score. When it is true, CalculateScore adds
        /// randomCriteriaCount to the averaged score.
        /// </summary>
        public bool isRandom = false;
        public int randomCriteriaCount = 0;
        public string scoringMethod = "Random";
        public int finalScore = 0;
        /// <summary>
        /// Bound to dgScores in the constructor, so any insert or clear here shows up in the list
        /// right away.
        /// </summary>
        public ObservableCollection<Voter> scoreTable = new ObservableCollection<Voter>();
        public QueueEntity queueRequest;
        Random random = new Random();
        Storyboard sbGridSplitter;
        public string backgroundMode = string.Empty;
        public OutlinedText songName = new OutlinedText();
        public DialogSingerVote()
        {
            InitializeComponent();
            dgScores.ItemsSource = scoreTable;
        }
        /// <summary>
        /// Prepares the window for one queue entry and starts the scoring flow. It returns false if
        /// setting the background or the text styles threw. Those errors are logged and the rest
        /// still runs, and a sound setup error does not change the return value.
        /// </summary>
        public bool InitVote(QueueEntity _queueRequest)
        {
            bool retVal = true;
            queueRequest = _queueRequest;
            if (!isInitialized)
            {
                try
                {
                    // The mode is upper-cased and trimmed, so "video", " Video " and "VIDEO" all
                    // select the same case. Any other value, including an empty one, falls to the
                    // solid colour.
                    backgroundMode = App.config.GetConfig("/Configuration/Scoring/Background/BackgroundMode", "Video").ToUpper();
                    backgroundMode = backgroundMode.Trim();
                    switch (backgroundMode)
                    {
                        case ("VIDEO"):
                            string backVideo = App.config.LocateRunTimeFile(App.config.GetConfig("/Configuration/Scoring/Background/BackgroundVideo", ""));
                            if (File.Exists(backVideo))
                            {
                                System.Windows.Media.MediaPlayer player = new System.Windows.Media.MediaPlayer();
                                player.Open(new Uri(backVideo));
                                VideoDrawing drawing = new VideoDrawing();
                                drawing.Player = player;
                                drawing.Rect = new Rect(0, 0, System.Windows.SystemParameters.WorkArea.Width, System.Windows.SystemParameters.WorkArea.Height);
                                DrawingBrush videoBrush = new DrawingBrush(drawing);
                                spSinger.Background = videoBrush;
                                // Restarting from zero when the media ends makes the background
                                // video loop for as long as the window lives.
                                player.MediaEnded += (s, e) =>
                                {
                                    player.Position = TimeSpan.Zero;
                                    player.Play();
                                };
                                player.Play();
                            }
                            else
                            {
                                App.logWriter.WriteLog(String.Format("Vote screen background video file does not exists, File : {0}", backVideo));
                            }
                            break;
                        case ("IMAGE"):
                            string backImage = App.config.LocateRunTimeFile(App.config.GetConfig("/Configuration/Scoring/Background/BackgroundImage", ""));
                            if (File.Exists(backImage))
                            {
                                System.Windows.Media.ImageBrush imageBrush = new System.Windows.Media.ImageBrush();
                                imageBrush.ImageSource = Graphics.LoadBitmap(backImage);
                                spSinger.Background = imageBrush;
                            }
                            else
                            {
                                App.logWriter.WriteLog(String.Format("Vote screen background image file does not exists, File : {0}", backImage));
                            }
                            break;
                        default:
                            string backColor = App.config.GetConfig("/Configuration/Scoring/Background/BackgroundColor", "Black");
                            // ColorConverter accepts colour names or hex strings. A value it
                            // cannot parse throws, which lands in the catch below and makes
                            // InitVote return false.
                            spSinger.Background = new SolidColorBrush((Color)System.Windows.Media.ColorConverter.ConvertFromString(backColor));
                            break;
                    }
                }
                catch (Exception e1)
                {
                    retVal = false;
                    App.logWriter.LogException("Vote screen background set error", e1);
                }
                try
                {
                    int picHeight = App.config.GetConfigInt("/Configuration/Scoring/Singer/PictureHeight");
                    // A height of zero or less hides both the picture and its border instead of
                    // sizing them.
                    if (picHeight > 0)
                    {
                        imgSingerImage.Height = picHeight;
                        string borderBrush = App.config.GetConfig("/Configuration/Scoring/Singer/PictureBorderColor", "");
                        // An empty border colour removes the border by setting its thickness to
                        // zero, rather than leaving the XAML default brush in place.
                        if (String.IsNullOrEmpty(borderBrush))
                        {
                            brdImageBorder.BorderThickness = new Thickness(0);
                        }
                        else
                        {
                            brdImageBorder.BorderBrush = new SolidColorBrush((Color)System.Windows.Media.ColorConverter.ConvertFromString(borderBrush));
                        }
                    }
                    else
                    {
                        imgSingerImage.Visibility = System.Windows.Visibility.Hidden;
                        brdImageBorder.Visibility = System.Windows.Visibility.Hidden;
                    }
                    txtSingerName.FontFamily = new System.Windows.Media.FontFamily(App.config.GetConfig("/Configuration/Scoring/Singer/TextFont", "Arial"));
                    txtSingerName.FontSize = App.config.GetConfigInt("/Configuration/Scoring/Singer/TextSize");
                    txtSingerName.Foreground = new SolidColorBrush((Color)System.Windows.Media.ColorConverter.ConvertFromString(App.config.GetConfig("/Configuration/Scoring/Singer/TextColor", "White")));
                    txtSongName.FontFamily = new System.Windows.Media.FontFamily(App.config.GetConfig("/Configuration/Scoring/SongName/TextFont", "Arial"));
                    txtSongName.FontSize = App.config.GetConfigInt("/Configuration/Scoring/SongName/TextSize");
                    txtSongName.Foreground = new SolidColorBrush((Color)System.Windows.Media.ColorConverter.ConvertFromString(App.config.GetConfig("/Configuration/Scoring/SongName/TextColor", "White")));
                    lblVote.Content = App.config.GetConfig("/Configuration/Scoring/VoteMessage/Text", "");
                    lblVote.FontFamily = new System.Windows.Media.FontFamily(App.config.GetConfig("/Configuration/Scoring/VoteMessage/TextFont", "Arial"));
                    lblVote.FontSize = App.config.GetConfigInt("/Configuration/Scoring/VoteMessage/TextSize");
                    lblVote.Foreground = new SolidColorBrush((Color)System.Windows.Media.ColorConverter.ConvertFromString(App.config.GetConfig("/Configuration/Scoring/VoteMessage/TextColor", "Red")));
                    txtScore.FontFamily = new System.Windows.Media.FontFamily(App.config.GetConfig("/Configuration/Scoring/FinalScore/TextFont", "Arial"));
                    txtScore.FontSize = App.config.GetConfigInt("/Configuration/Scoring/FinalScore/TextSize");
                    txtScore.Foreground = new SolidColorBrush((Color)System.Windows.Media.ColorConverter.ConvertFromString(App.config.GetConfig("/Configuration/Scoring/FinalScore/TextColor", "Red")));
                    dgScores.FontFamily = new System.Windows.Media.FontFamily(App.config.GetConfig("/Configuration/Scoring/VoteList/TextFont", "Arial"));
                    dgScores.FontSize = App.config.GetConfigInt("/Configuration/Scoring/VoteList/TextSize");
                    // The vote-list columns reuse the brushes built above, so the list colours
                    // follow the song-name, singer-name and final-score colours.
                    clnOrder.Foreground = txtSongName.Foreground;
                    clnVoter.Foreground = txtSingerName.Foreground;
                    clnScore.Foreground = txtScore.Foreground;
                }
                catch (Exception e2)
                {
                    retVal = false;
                    App.logWriter.LogException("Vote screen properties set error", e2);
                }
                try
                {
                    string voteSoundFile = App.config.GetConfig("/Configuration/Scoring/Sounds/VoteSound", "");
                    string soundFile = App.config.LocateRunTimeFile(voteSoundFile);
                    // A sound flag is set only when the resolved file exists. Later playback
                    // checks these flags, so a missing file just means silence.
                    if (File.Exists(soundFile))
                    {
                        voteSoundPlayer.LoadedBehavior = MediaState.Manual;
                        voteSoundPlayer.Volume = App.config.GetSoundVolume();
                        voteSoundPlayer.Source = new Uri(soundFile);
                        voteSound = true;
                    }

                    // Final score sound
                    voteSoundFile = App.config.GetConfig("/Configuration/Scoring/Sounds/FinalScoreSound", "");
                    soundFile = App.config.LocateRunTimeFile(voteSoundFile);
                    if (File.Exists(soundFile))
                    {
                        finalSoundPlayer.LoadedBehavior = MediaState.Manual;
                        finalSoundPlayer.Source = new Uri(soundFile);
                        finalSoundPlayer.Volume = App.config.GetSoundVolume();
                        finalSound = true;
                    }
                }
                catch (Exception e3)
                {
                    App.logWriter.LogException("Vote screen sound setting error", e3);
                }
            }
            // Everything from here runs on every call, including calls on a window that was hidden
            // and reused, to clear the previous song's votes, score and cancel state.
            isInitialized = true;
            isCanceled = false;
            scoreTable.Clear();
            dgScores.BeginAnimation(UIElement.OpacityProperty, null); //drop the fade-out that holds the list at opacity 0
            App.participants.VotedReset();

            imgSingerImage.Source = Graphics.LoadBitmap(queueRequest.singer.GetPicture(false));
            txtSingerName.Text = queueRequest.singer.name;
            // Builds "Title - Artist", or just the title when no artist is set. For example, a
            // song "Hello" by "Adele" becomes "Hello - Adele".
            string songVoteName = (string.IsNullOrEmpty(queueRequest.entity.artistName)) ? queueRequest.entity.mediaName : queueRequest.entity.mediaName + " - " + queueRequest.entity.artistName;
            txtSongName.Text = songVoteName;

            // Both labels start hidden. Storyboard_Completed or StartVoteTimer shows them,
            // depending on the scoring method.
            lblVote.Visibility = System.Windows.Visibility.Hidden;
            lblTimer.Visibility = System.Windows.Visibility.Hidden;
            txtScore.Text = string.Empty;
            if (App.config.GetConfigInt("/Configuration/Announcing/Announce") > 0)
            {
                // The first call looks up the storyboard and begins it as controllable, which is
                // what allows the later Seek, Resume and Stop calls on it. Later calls rewind that
                // same instance and resume it.
                if (sbGridSplitter == null )
                {
                    sbGridSplitter = (Storyboard)this.FindResource("sbGridSplitter");
                    sbGridSplitter.Begin(this, true);
                }
                else
                {
                    sbGridSplitter.Seek(this, TimeSpan.Zero, TimeSeekOrigin.BeginTime);
                    sbGridSplitter.Resume(this);
                }
            }
            else
            {
                // With no intro animation, the first column is collapsed so the second takes the
                // full width. The scoring step is then invoked directly with null arguments.
                col1.Width = new GridLength(0, GridUnitType.Star);
                col2.Width = new GridLength(100, GridUnitType.Star);
                Storyboard_Completed(null, null);
            }
            return retVal;
        }
        /// <summary>
        /// Escape marks the vote as canceled and closes with DialogResult true. The Closing handler
        /// then hides the window without fading the main window back in. Other keys are left
        /// unhandled so they keep routing.
        /// </summary>
        private void wndSingerVote_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                isCanceled = true;
                e.Handled = true;
                DialogResult = true;
                Close();
            }
            else
            {
                e.Handled = false;
            }

        }
        private void wndSingerVote_Loaded(object sender, RoutedEventArgs e)
        {

        }
        /// <summary>
        /// Averages the collected votes with integer division, or uses overrideScore when it is
        /// above zero. For example, votes 80, 95 and 70 give 245 / 3 = 81, and with isRandom and 3
        /// criteria this becomes 84. A count of zero divides by 1, so an empty table yields 0.
        /// </summary>
        public void CalculateScore(int overrideScore = -1)
        {
            try
            {
                if (isCanceled)
                {
                    return;
                }
                if (overrideScore > 0)
                {
                    finalScore = overrideScore;
                }
                else
                {
                    int count = scoreTable.Count;
                    int total = scoreTable.Sum(v => v.VoterScore);
                    finalScore = total / ((count > 0) ? count : 1);
                    if (isRandom)
                    {
                        finalScore += randomCriteriaCount;
                    }
                }
                // A result of zero or less shows no score. It closes with DialogResult false, so
                // the Closing handler fades the main window back in.
                if (finalScore <= 0)
                {
                    DialogResult = false;
                    Close();
                    return;
                }
                // Caps the score at 100. The random path can pass 100 once the criteria count is
                // added, for example 99 + 3 = 102.
                if (finalScore > 100)
                {
                    finalScore = 100;
                }
                if ((queueRequest != null) && (queueRequest.singer != null))
                {
                    queueRequest.singer.point = finalScore;
                }
                txtScore.Text = finalScore.ToString();
                // Fades out the vote list so the final score stands alone. InitVote clears this
                // animation on the next song so the list becomes visible again.
                Storyboard sb = (Storyboard)this.FindResource("DataGridFadeOut");
                if (sb != null)
                {
                    sb.Begin(this);
                }
                if (finalSound)
                {
                    finalSoundPlayer.Position = new TimeSpan(0);
                    finalSoundPlayer.Volume = App.config.GetSoundVolume();
                    finalSoundPlayer.Play();
                }
            }
            catch (Exception e5)
            {
                App.logWriter.LogException("Final score display error", e5);
            }
            // Runs even after a cancel or a display error. With a positive duration, a one-shot
            // timer calls QueueHandler.CloseVoteWindow after that many seconds, on a timer thread
            // rather than the UI thread.
            int finalShowDuration = App.config.GetConfigInt("/Configuration/Scoring/FinalScoreShowDuration");
            if (finalShowDuration > 0)
            {
                System.Timers.Timer tmrClose = new System.Timers.Timer(finalShowDuration * 1000);
                tmrClose.AutoReset = false;
                tmrClose.Elapsed += (s, el) => QueueHandler.CloseVoteWindow();
                tmrClose.Enabled = true;
            }
        }
        /// <summary>
        /// Records a vote from a participant and marks them as voted. Once the table reaches a
        /// positive MinVoters count, it computes the final score without waiting for the countdown.
        /// </summary>
        public void AddScore(Participant voter, int score)
        {
            voter.isVoted = true;
            AddScore(voter.name, score);
            int minVoters = App.config.GetConfigInt("/Configuration/Scoring/MinVoters");
            if (minVoters > 0 && minVoters <= scoreTable.Count)
            {
                CalculateScore();
            }
        }
        /// <summary>
        /// Each new vote goes to the top of the list. Its number is the count before the insert
        /// plus one, so the third vote is numbered 3 and shown first. The list is made visible on
        /// the first vote.
        /// </summary>
        public void AddScore(string voterName, int score)
        {
            try
            {
                scoreTable.Insert(0, new Voter { VoterNumber = scoreTable.Count + 1, VoterName = voterName, VoterScore = score });
                if (dgScores.Visibility != Visibility.Visible)
                {
                    dgScores.Visibility = Visibility.Visible;
                }

                if (voteSound)
                {
                    voteSoundPlayer.Position = new TimeSpan(0);
                    voteSoundPlayer.Volume = App.config.GetSoundVolume();
                    voteSoundPlayer.Play();
                }
            }
            catch (Exception e3)
            {
                App.logWriter.LogException("Adding score failed", e3);
            }
        }
        /// <summary>
        /// Generates a score from the configured range. With no criteria it passes one random value
        /// straight to CalculateScore. With criteria, a one-second timer adds one random entry per
        /// criterion and then averages them.
        /// </summary>
        public void RandomScore()
        {
            isRandom = true;
            int minScore = App.config.GetConfigInt("/Configuration/Scoring/RandomScore/RandomScoreMin");
            // A minimum outside 0 to 100 falls back to 90.
            if (minScore < 0 || minScore > 100)
            {
                minScore = 90;
            }
            // One is added because Random.Next excludes its upper bound. For example, a configured
            // maximum of 100 becomes 101, so Next(90, 101) returns 90 through 100. If the minimum
            // is not below the resulting maximum, Next throws and the exception reaches the
            // caller.
            int maxScore = App.config.GetConfigInt("/Configuration/Scoring/RandomScore/RandomScoreMax") + 1;
            if (maxScore  < 0 || maxScore > 101)
            {
                maxScore = 101;
            }
            Random random = new Random();
            int score = random.Next(minScore, maxScore);
            string scoreCriteria = App.config.GetConfig("/Configuration/Scoring/RandomScore/RandomScoreCriterias", "");
            if (String.IsNullOrEmpty(scoreCriteria))
            {
                CalculateScore(score);
            }
            else
            {
                // Each comma-separated name becomes one voter row. For example, "Pitch,Rhythm"
                // adds Pitch at 1 s and Rhythm at 2 s, then stops the timer and calculates at 3 s.
                string[] scoreCriteriaList = scoreCriteria.Split(',');
                randomCriteriaCount = scoreCriteriaList.Count();
                int scoreCriteriaIndex = 0;
                System.Timers.Timer scoreTimer = new Timer(1000);
                scoreTimer.AutoReset = true;
                // Elapsed fires on a thread-pool thread, so every change to the grid or the score
                // is posted to the window's Dispatcher instead of being made here.
                scoreTimer.Elapsed += new System.Timers.ElapsedEventHandler((s, e) =>
                {
                    Action scoreAction;
                    Action calculateAction;
                    // A cancel stops the timer on its next tick, so no further rows are added and
                    // no score is calculated.
                    if (isCanceled)
                    {
                        scoreTimer.Enabled = false;
                        return;
                    }
                    if (scoreCriteriaIndex < scoreCriteriaList.Count())
                    {
                        scoreCriteriaIndex++;
                        scoreAction = () =>
                        {
                            try
                            {
                                App.queueHandler.dialogVote.AddScore(scoreCriteriaList[scoreCriteriaIndex - 1], random.Next(minScore, maxScore));
                            }
                            catch (Exception e2)
                            {
                                scoreTimer.Enabled = false;
                                App.logWriter.LogException("Random score add error", e2);
                            }
                        };
                        this.Dispatcher.BeginInvoke(scoreAction);
                    }
                    else
                    {
                        scoreTimer.Enabled = false;
                        calculateAction = () =>
                        {
                            try
                            {
                                App.queueHandler.dialogVote.CalculateScore();
                            }
                            catch (Exception e3)
                            {
                                scoreTimer.Enabled = false;
                                App.logWriter.LogException("Random score calculate error", e3);
                            }

                        };
                        this.Dispatcher.BeginInvoke(calculateAction);
                    }
                });
                scoreTimer.Enabled = true;
            }
        }
        /// <summary>
        /// Starts the scoring phase once the intro is finished, or right away when there is no
        /// intro. The configured method is compared upper-cased, so only "random" in any casing
        /// selects generated scores, and every other value opens the vote.
        /// </summary>
        private void Storyboard_Completed(object sender, EventArgs e)
        {
            try
            {
                isRandom = false;
                scoringMethod = App.config.GetConfig("/Configuration/Scoring/ScoringMethod", "Random").ToUpper();
                if (scoringMethod == "RANDOM")
                {
                    lblVote.Visibility = System.Windows.Visibility.Hidden;
                    // Zero heights collapse the vote message and the countdown so they take no
                    // layout space while random scores are shown.
                    lblVote.Height = 0;
                    lblTimer.Height = 0;
                    RandomScore();
                }
                else
                {
                    // Sets the shared voting flag. The Closing handler clears it again.
                    QueueHandler.isVoting = true;
                    lblVote.Visibility = System.Windows.Visibility.Visible;
                    StartVoteTimer();
                    string screenSoundFile = App.config.GetConfig("/Configuration/Scoring/Sounds/VoteScreenSound", "");
                    string soundFile = App.config.LocateRunTimeFile(screenSoundFile);
                    if (File.Exists(soundFile))
                    {
                        voteScreenPlayer.Source = new Uri(soundFile);
                        voteScreenPlayer.Play();
                    }
                }
            }
            catch (Exception e1)
            {
                App.logWriter.WriteLog(String.Format("Vote screen error : {0}", e1.Message));
            }
        }
        /// <summary>
        /// Builds a countdown from discrete string keyframes on lblTimer's content. When the
        /// storyboard completes, it sends VOTESTOP. A duration of zero or less starts no countdown,
        /// so the vote stays open until something else ends it.
        /// </summary>
        private void StartVoteTimer()
        {
            int totalSeconds = App.config.GetConfigInt("/Configuration/Scoring/VoteDuration");
            if (totalSeconds > 0)
            {
                lblTimer.FontFamily = lblVote.FontFamily;
                lblTimer.FontSize = lblVote.FontSize;
                lblTimer.Foreground = txtScore.Foreground;
                lblTimer.Visibility = System.Windows.Visibility.Visible;
                Storyboard storyVoteTimer = new System.Windows.Media.Animation.Storyboard();
                StringAnimationUsingKeyFrames stringAnimationFrames = new StringAnimationUsingKeyFrames();
                StringKeyFrameCollection keyFrames = new StringKeyFrameCollection();
                // One frame is made per second, counting down. For 3 seconds: "00:03" at 1 s,
                // "00:02" at 2 s and "00:01" at 3 s, and the storyboard then completes. For
                // example, 75 seconds is shown as "01:15".
                for (int i = totalSeconds; i > 0; i--)
                {
                    DiscreteStringKeyFrame keyFrame = new DiscreteStringKeyFrame(
                        string.Format("{0:D2}:{1:D2}", i / 60, i % 60),
                        KeyTime.FromTimeSpan(new TimeSpan(0, 0, totalSeconds - i + 1))
                        );
                    keyFrames.Add(keyFrame);
                }
                stringAnimationFrames.KeyFrames = keyFrames;
                storyVoteTimer.Children.Add(stringAnimationFrames);
                Storyboard.SetTarget(stringAnimationFrames, lblTimer);
                Storyboard.SetTargetProperty(stringAnimationFrames, new System.Windows.PropertyPath(System.Windows.Controls.Label.ContentProperty));
                storyVoteTimer.Completed += new EventHandler((s, e) =>
                {
                    if (App.queueHandler.dialogVote != null)
                    {
                        QueueHandler.VoteAction("VOTESTOP", -1);
                    }
                });
                storyVoteTimer.Begin();
            }
        }
        /// <summary>
        /// Cancels every close and hides the window instead, which keeps the instance and its
        /// one-time setup available for the next InitVote call.
        /// </summary>
        private void wndSingerVote_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (App.config.GetConfigInt("/Configuration/Announcing/Announce") > 0 && sbGridSplitter != null)
                sbGridSplitter.Stop();
            QueueHandler.isVoting = false;
            e.Cancel = true;
            // Only a close with DialogResult false, the non-positive score path, fades the main
            // window back in here.
            if (DialogResult == false)
            {
                App.MainWindowFadeIn();
            }
            this.Hide();
        }
    }
}
