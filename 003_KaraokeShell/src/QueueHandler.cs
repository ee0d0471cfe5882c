/*
 * Keeps the karaoke song queue, where requests from participants are added, reordered, removed and
 * banned, and the head entry is played in an external player process. App.lockQueue guards
 * entitiesQueue, while PlayLock serialises play transitions through Monitor.TryEnter, so a busy
 * transition makes other callers skip rather than wait. Control runs from PlayNext through an
 * optional announce dialog to StartPlay. The player's Exited handler then shows the vote dialog,
 * calls PlayNext, or calls StopQueue. Dialog work is posted to the UI thread through
 * Dispatcher.BeginInvoke. ExportDataToXMLFile writes a snapshot of the unplayed entries.
 */
using System;
using System.Xml;
using System.Windows;
using System.Threading;
using System.Collections;
using System.Windows.Controls;
using System.Collections.Generic;

using MahApps.Metro.Controls;

using Ionic.Zip;

namespace KaraokeShell
{
    public class QueueHandler
    {
        /// <summary>
        /// StopQueue, RemoveQueue and PlayNext take this lock with TryEnter, never a blocking wait.
        /// </summary>
        public static object PlayLock = new object();
        /// <summary>
        /// Set by StartPlay when a real start begins, and cleared by StopPlay.
        /// </summary>
        public static bool isPlaying = false;
        /// <summary>
        /// While true, PlayNext and StopQueue return without doing anything.
        /// </summary>
        public static bool isVoting = false;

        /// <summary>
        /// Single dialog instances reused for every song. The static methods reach them through
        /// App.queueHandler.
        /// </summary>
        public DialogSingerAnnounce dialogAnnounce = new DialogSingerAnnounce();
        public DialogSingerVote dialogVote = new DialogSingerVote();

        /// <summary>
        /// Index 0 is the head: the song playing or the next to play. This class changes the list
        /// under App.lockQueue.
        /// </summary>
        public List<QueueEntity> entitiesQueue = new List<QueueEntity>();

        /// <summary>
        /// Last issued queue ID. It is incremented under the lock, so IDs are unique and start at
        /// 1.
        /// </summary>
        private long queueID = 0;

        public bool AddQueue(int libraryKey, long id, string ipAddress)
        {
            lock(App.lockQueue)
            {
                MediaLibrary mediaLibrary = App.libraries.GetLibrary(libraryKey).mediaLibrary;
                // An unknown entity returns false before the participant is touched or anything is
                // queued.
                if (!mediaLibrary.GetEntity(id)) return false;
                Participant singer = App.participants.GetParticipant(ipAddress);

                // Counted before the capacity check, so a request rejected for a full queue still
                // counts.
                singer.queueRequests++;

                QueueEntity entity = new QueueEntity();
                entity.queueID = ++queueID;
                entity.libraryKey = libraryKey;
                entity.entityKey = id;
                entity.singer = singer;
                entity.qStatus = (int)Enums.QueueStatus.Queued;
                entity.entity.Read(mediaLibrary);

                // A queueSize of 1 replaces the whole queue with the new request, 0 means no
                // limit, and a value above 1 is a cap. Example: with a size of 3 and 3 entries,
                // the request returns false.
                if (App.config.queueSize == 1)
                {
                    entitiesQueue.Clear();
                    entitiesQueue.Add(entity);
                }
                else if (App.config.queueSize == 0)
                {
                    entitiesQueue.Add(entity);
                }
                else if (App.config.queueSize > 1)
                {
                    if (App.config.queueSize > entitiesQueue.Count) //queue not full yet?
                    {
                        entitiesQueue.Add(entity);
                    }
                    else //queue full, no more queueing
                    {
                        return false;
                    }
                }
            }

            // Runs outside the lock. When admin-only control is off and the new request is the
            // only entry, playback starts at once. With a queueSize of 1, that is every accepted
            // request.
            if (App.config.GetConfigInt("/Configuration/Queue/AdminOnlyControl") == 0 && entitiesQueue.Count == 1)
            {
                PlayNext();
            }
            return true;
        }

        public void StopQueue()
        {
            if (isVoting) return;

            // If a play transition already holds PlayLock, this stop request is dropped.
            if (Monitor.TryEnter(PlayLock))
            {
                try
                {
                    // Locks are taken PlayLock first, then lockQueue, the same order PlayNext
                    // uses.
                    lock (App.lockQueue)
                    {
                        CloseAnnounceWindow();

                        // Only a head that is Playing is removed. A queued head that has not
                        // started stays.
                        if (entitiesQueue.Count > 0 && entitiesQueue[0].qStatus == (int)Enums.QueueStatus.Playing)
                        {
                            entitiesQueue.RemoveAt(0);
                        }
                    }

                    // The main window fade-in and the player stop happen after the queue lock is
                    // released, while PlayLock is still held.
                    App.MainWindowFadeIn();

                    StopPlay();
                }
                finally
                {
                    Monitor.Exit(PlayLock);
                }
            }
        }

        public bool RemoveQueue(long id, Participant requester)
        {
            lock (App.lockQueue)
            {
                // Removing inside the foreach is followed at once by break, so the enumerator is
                // never advanced after the change.
                foreach (QueueEntity entity in entitiesQueue)
                {
                    if (entity.queueID == id)
                    {
                        // Only an admin, the master remote, or the requester with the same IP can
                        // remove an entry. Others are ignored, and the method returns true either
                        // way.
                        if (requester.isAdmin || requester.isMasterRemote || entity.singer.ipAddress == requester.ipAddress)
                        {
                            if (entity.qStatus == (int)Enums.QueueStatus.Playing)
                            {
                                // TryEnter does not wait: if PlayLock is held, the entry is still
                                // removed but the player is not stopped here.
                                if (Monitor.TryEnter(PlayLock))
                                {
                                    try
                                    {
                                        StopPlay();
                                    }
                                    finally
                                    {
                                        Monitor.Exit(PlayLock);
                                    }

                                }
                            }

                            entitiesQueue.Remove(entity);
                            break;
                        }
                    }
                }
            }
            return true;
        }

        public bool ClearQueue()
        {
            lock (App.lockQueue)
            {
                // Empties the list only. A running player is not stopped.
                entitiesQueue.Clear();
            }
            return true;
        }

        public void QueueBan(long id, Participant admin, string ipAddress = "")
        {
            lock (App.lockQueue)
            {
                foreach (QueueEntity entity in entitiesQueue)
                {
                    // Matches by queue ID or, when ipAddress is given, by the singer's IP. Only
                    // the first match is handled.
                    if (entity.queueID == id || (!ipAddress.IsEmpty() && ipAddress == entity.singer.ipAddress))
                    {
                        // An admin singer is never banned, and the method returns without checking
                        // later entries.
                        if (entity.singer.isAdmin) return;
                        // The ban is set on the Participant, so it covers that singer. Their
                        // queued entries stay in the list.
                        entity.singer.isBanned = true;
                        break;
                    }
                }
            }
        }

        public void QueueUp(long id)
        {
            lock (App.lockQueue)
            {
                // Starts at 1 because the head cannot move up.
                for(int i = 1; i < entitiesQueue.Count; i++)  //not moving first one
                {
                    if (entitiesQueue[i].queueID == id)
                    {
                        // An entry at index 1 cannot swap above a head that is playing.
                        if (i == 1 && entitiesQueue[0].qStatus == (int)Enums.QueueStatus.Playing)
                        {
                            return;
                        }
                        QueueEntity tEntity = entitiesQueue[i];
                        entitiesQueue[i] = entitiesQueue[i - 1];
                        entitiesQueue[i - 1] = tEntity;
                        break;
                    }
                }
            }
        }

        public void QueueDown(long id)
        {
            lock (App.lockQueue)
            {
                // Stops before the last index because the last entry cannot move down.
                for (int i = 0; i < entitiesQueue.Count - 1; i++) //not moving last one
                {
                    if (entitiesQueue[i].queueID == id)
                    {
                        // A playing head is never moved down.
                        if (i == 0 &&  entitiesQueue[i].qStatus == (int)Enums.QueueStatus.Playing)
                        {
                            return;
                        }
                        QueueEntity tEntity = entitiesQueue[i];
                        entitiesQueue[i] = entitiesQueue[i + 1];
                        entitiesQueue[i + 1] = tEntity;
                        break;
                    }
                }
            }
        }

        public void PlayNext()
        {
            if (isVoting) return;
            if (Monitor.TryEnter(PlayLock))
            {
                try
                {
                    lock (App.lockQueue)
                    {
                        if (entitiesQueue.Count > 0)
                        {
                            bool stopped = false;

                            // Any status past Queued means the head was already started. It is
                            // stopped and dropped before the next entry is promoted.
                            if (entitiesQueue[0].qStatus > (int)Enums.QueueStatus.Queued)
                            {
                                CloseAnnounceWindow();
                                StopPlay();
                                entitiesQueue.RemoveAt(0);
                                stopped = true;
                            }
                            if (entitiesQueue.Count > 0)
                            {
                                // Marked Playing before the announce dialog appears, so a later
                                // PlayNext treats it as started and removes it.
                                entitiesQueue[0].qStatus = (int)Enums.QueueStatus.Playing;

                                // show singer announce window
                                if (IsCheck.AnnounceAllowed())
                                {
                                    // On the announce path this method returns here. StartPlay is
                                    // called from ShowAnnounceWindow after the dialog closes.
                                    ShowAnnounceWindow();
                                    return;
                                }

                                //stop and start has delay
                                if(!App.isManuallyStopped)
                                {
                                    // The delay applies only when this call stopped a song and
                                    // App.isManuallyStopped is false. Example: a QueueDelay of 3
                                    // sleeps 3000 ms while holding both PlayLock and the queue
                                    // lock.
                                    if (stopped  && App.config.GetConfigInt("/Configuration/Queue/QueueDelay") > 0)
                                        Thread.Sleep(App.config.GetConfigInt("/Configuration/Queue/QueueDelay") * 1000);
                                }

                                StartPlay(entitiesQueue[0].libraryKey, entitiesQueue[0].entityKey);
                            }
                            else
                            {
                                // Reached when removing the finished head left the queue empty.
                                App.MainWindowFadeIn();
                            }
                        }
                    }
                }
                finally
                {
                    Monitor.Exit(PlayLock);
                }
            }

        }

        /// <summary>
        /// Static so it can be called without the queue. ipAddress is only used to record the
        /// singer's last played song.
        /// </summary>
        public static void StartPlay(int libraryKey, long id, string ipAddress = "")
        {
            try
            {
                // With SimulatePlay set to "1", no player starts and no hit is counted. The vote
                // window is shown only if scoring is allowed.
                if (App.config.GetConfig("//Common/SimulatePlay", "") == "1")
                {
                    App.logWriter.WriteLog("Simulate set, not playing!");

                    //show voting window
                    if (IsCheck.ScoringAllowed())
                    {
                        ShowVoteWindow();
                        return;
                    }

                    return;
                }
                isPlaying = true;
                LibraryVM lib = App.libraries.GetLibrary(libraryKey);
                // The hit is counted before the entity is loaded, so an id that GetEntity rejects
                // still gets a hit.
                lib.mediaLibrary.HitCount(id);

                if (lib.mediaLibrary.GetEntity(id))
                {
                    MediaEntityVM mediaEntity = new MediaEntityVM();
                    // GetEntity loads the row into the library, and Read copies it from there.
                    mediaEntity.Read(lib.mediaLibrary);

                    // PlayNext and the announce path pass no ipAddress, so only other callers
                    // update the singer here.
                    if (!ipAddress.IsEmpty())
                    {
                        Participant singer = App.participants.GetParticipant(ipAddress);
                        singer.lastPlayedSong = mediaEntity.mediaName + " - " + mediaEntity.artistName;
                        singer.lastPlayedTime = DateTime.Now;
                    }

                    MediaPlayerParamsVM mediaParams = new MediaPlayerParamsVM();
                    mediaParams.Read(id, lib.mediaLibrary);
                    lib.mediaLibrary.AddNavigationNode("Playing", mediaEntity.mediaName);

                    MediaHandler mediaHandler = new MediaHandler();

                    // With no selected player, a handler is found from the media path. Otherwise
                    // the named player runs with the entity's stored command line.
                    if(mediaEntity.selectedPlayer.IsEmpty())
                    {
                        mediaHandler.FindMediaHandler(mediaEntity.mediaPath);
                    }
                    else
                    {
                        mediaHandler.GetMediaHandler(mediaEntity.selectedPlayer);
                        mediaHandler.player.CommandLine = mediaEntity.playerParams;
                    }

                    if (mediaHandler.HandlerLocated)
                    {
                        // isManuallyStopped is true during StopPlay, so the previous player's
                        // Exited handler sees a manual stop and does not advance the queue. It is
                        // reset before the new player starts.
                        App.isManuallyStopped = true;
                        StopPlay();
                        App.isManuallyStopped = false;

                        App.mediaPlayer = mediaHandler.ExecHandler(lib, mediaEntity, mediaParams);
                        // Process.Exited is only raised when EnableRaisingEvents is true.
                        App.mediaPlayer.EnableRaisingEvents = true;
                        // Decides what follows the end of the song, whether the player closed on
                        // its own or was stopped.
                        App.mediaPlayer.Exited += delegate (object s, EventArgs e) {

                            // next in queue
                            if (App.config.GetConfigBool("/Configuration/Queue/AutoPlay"))
                            {
                                if (!App.isManuallyStopped)
                                {
                                    //show voting window
                                    if (IsCheck.ScoringAllowed())
                                    {
                                        ShowVoteWindow();
                                        return;
                                    }

                                    App.queueHandler.PlayNext();

                                    return;
                                }
                            }
                            else
                            {
                                // With AutoPlay off, a natural exit removes the head through
                                // StopQueue, while a manual stop leaves the queue unchanged.
                                if (!App.isManuallyStopped) //player exited
                                {
                                    App.queueHandler.StopQueue();
                                }
                                else //stop button pressed
                                {
                                    // do nothing
                                }
                            }
                        };
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged. The caller gets no signal that the start failed.
                App.logWriter.WriteLog("Media player execute error : " + ex.Message);
            }
        }

        // close player
        public static void StopPlay()
        {
            try
            {
                // Cleared first, before any attempt to close the process.
                isPlaying = false;

                if (App.mediaPlayer != null && !App.mediaPlayer.HasExited)
                {
                    // allow VLC player to save stats
                    App.mediaPlayer.CloseMainWindow();
                    // Waits up to 5 s after the close request. If the player is still running, it
                    // is killed and given another 5 s, so at most about 10 s in all.
                    App.mediaPlayer.WaitForExit(5000);

                    if (!App.mediaPlayer.HasExited)
                    {
                        App.mediaPlayer.Kill();
                        App.mediaPlayer.WaitForExit(5000);
                    }
                    // Releases the Process object's resources. App.mediaPlayer still refers to it
                    // afterwards.
                    App.mediaPlayer.Close();
                }
            }
            catch (Exception ex)
            {
                App.logWriter.LogException("Media player stop error!", ex);
            }
        }

        /// <summary>
        /// Posts the work to the UI thread and returns at once, which lets PlayNext release its
        /// locks.
        /// </summary>
        public static void ShowAnnounceWindow()
        {
            // Show popup
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                // Show window
                if (App.queueHandler.dialogAnnounce.InitAnnounce(App.queueHandler.entitiesQueue[0]))
                {
                    // The main window is faded out only when InitAnnounce accepted the head entry.
                    App.MainWindowFadeOut();
                    if (App.queueHandler.dialogAnnounce.Owner == null) App.queueHandler.dialogAnnounce.Owner = App.mainWindow;
                    // ShowDialog blocks this UI callback until CloseAnnounceWindow or the user
                    // closes the dialog.
                    App.queueHandler.dialogAnnounce.ShowDialog();
                    // A false closeResult starts nothing, and the head stays marked Playing.
                    if (App.queueHandler.dialogAnnounce.closeResult == false) return;
                    // Checked again because the queue can change while the dialog is open.
                    // Whatever entry is the head at that point is played.
                    if (App.queueHandler.entitiesQueue.Count > 0)
                    {
                        StartPlay(App.queueHandler.entitiesQueue[0].libraryKey, App.queueHandler.entitiesQueue[0].entityKey);
                    }
                    else
                    {
                        App.MainWindowFadeIn();
                    }
                }
            }));
        }
        /// <summary>
        /// Setting DialogResult closes a window shown with ShowDialog. singerReadyToSing becomes
        /// that result. Any exception on the UI thread is logged.
        /// </summary>
        public void CloseAnnounceWindow(bool singerReadyToSing = false)
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    if (dialogAnnounce.Visibility == Visibility.Visible)
                    {
                        dialogAnnounce.DialogResult = singerReadyToSing;
                    }
                }
                catch (Exception ex)
                {
                    App.logWriter.WriteLog("Announce window close error  : {0}".FormatWith(ex.Message));
                }
            }));
        }

        public static void ShowVoteWindow()
        {
            // The player is stopped before voting. With an empty queue, no window is shown.
            StopPlay();
            if (App.queueHandler.entitiesQueue.Count < 1) return;
            //show popup
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                // Checked again on the UI thread, because the queue can change before the posted
                // callback runs.
                if (App.queueHandler.entitiesQueue.Count > 0)
                {
                    App.queueHandler.dialogVote.InitVote(App.queueHandler.entitiesQueue[0]);
                    if (App.queueHandler.dialogVote.Owner == null) App.queueHandler.dialogVote.Owner = App.mainWindow;
                    App.queueHandler.dialogVote.ShowDialog();
                    // PlayNext waits out the queue delay holding the queue lock, so it runs off the UI thread
                    ThreadPool.QueueUserWorkItem(state => App.queueHandler.PlayNext());
                }
            }));
        }
        /// <summary>
        /// Setting DialogResult to true closes the vote dialog shown with ShowDialog.
        /// </summary>
        public static void CloseVoteWindow()
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    if (App.queueHandler.dialogVote.Visibility == Visibility.Visible)
                    {
                        App.queueHandler.dialogVote.DialogResult = true;
                    }
                }
                catch (Exception ex)
                {
                    App.logWriter.WriteLog("Vote window close error  : {0}".FormatWith(ex.Message));
                }
            }));
        }

        /// <summary>
        /// Applies a remote vote command on the UI thread. An unknown action does nothing, and
        /// score defaults to -1.
        /// </summary>
        public static void VoteAction(string action, int score = -1, Participant voter = null)
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    switch (action)
                    {
                        case "VOTESTOP":
                            // "VOTESTOP" calculates with -1, while "VOTEOVERRIDE" calculates with
                            // the given score.
                            App.queueHandler.dialogVote.CalculateScore(-1);
                            break;
                        case "VOTEOVERRIDE":
                            App.queueHandler.dialogVote.CalculateScore(score);
                            break;
                        case "VOTESCORE":
                            // Adds one voter's score to the dialog.
                            App.queueHandler.dialogVote.AddScore(voter, score);
                            break;
                        case "VOTECANCEL":
                            // Closes the dialog with a false result, then marks it canceled.
                            App.queueHandler.dialogVote.DialogResult = false;
                            App.queueHandler.dialogVote.Close();
                            App.queueHandler.dialogVote.isCanceled = true;
                            break;
                    }
                }
                catch (Exception ex)
                {
                    App.logWriter.WriteLog("Vote  window close error  : {0}".FormatWith(ex.Message));
                }
            }));
        }

        //export all queued data to xml file
        public bool ExportDataToXMLFile(string xmlFile, MediaLibrary mediaLibrary)
        {
            bool result = true;

            try
            {
                // The using block disposes the writer even when an exception leaves the method
                // early.
                using (XmlTextWriter xmlWriter = new XmlTextWriter(xmlFile, System.Text.Encoding.UTF8))
                {
                    xmlWriter.WriteStartDocument();
                    xmlWriter.WriteStartElement("MediaLibrary");
                    // Config and navigation nodes come from the library passed in, not from the
                    // libraries of the queued songs.
                    mediaLibrary.ExportConfigNodeToXMLFile(xmlWriter);
                    mediaLibrary.ExportNavigationNodeToXMLFile(xmlWriter);

                    // one connection of this request's own for each library the queue holds songs of
                    Dictionary<int, MediaLibrary> entityLibraries = new Dictionary<int, MediaLibrary>();
                    QueueEntity[] queued;
                    lock (App.lockQueue)
                    {
                        // The queue is copied under the lock, so the database and XML work below
                        // runs without holding it.
                        queued = entitiesQueue.ToArray();
                    }
                    foreach (QueueEntity queue in queued)
                    {
                        // Entries already played are left out of the export.
                        if (queue.qStatus == (int)Enums.QueueStatus.Played) continue;

                        MediaLibrary entityLibrary;
                        if (!entityLibraries.TryGetValue(queue.libraryKey, out entityLibrary))
                        {
                            entityLibrary = entityLibraries[queue.libraryKey] = new MediaLibrary(true, App.libraries.GetLibrary(queue.libraryKey));
                        }
                        // An entity that cannot be loaded is skipped without any output.
                        if(!entityLibrary.LoadEntity(queue.entityKey))
                        {
                            continue;
                        }
                        // Each row the reader returns becomes one Entity element carrying the
                        // queue details.
                        while (entityLibrary.sqReader != null && entityLibrary.sqReader.Read())
                        {
                            xmlWriter.WriteStartElement("Entity");

                            xmlWriter.WriteElementString("LibraryKey", queue.libraryKey.ToString());
                            entityLibrary.ExportEntityPartToXMLFile(xmlWriter);

                            xmlWriter.WriteStartElement("Participant");
                            xmlWriter.WriteCData(queue.singer.name);
                            xmlWriter.WriteEndElement();

                            xmlWriter.WriteStartElement("ParticipantPicture");
                            xmlWriter.WriteCData(queue.singer.GetPicture(true));
                            xmlWriter.WriteEndElement();

                            xmlWriter.WriteStartElement("ParticipantAddress");
                            xmlWriter.WriteCData(queue.singer.ipAddress);
                            xmlWriter.WriteEndElement();

                            xmlWriter.WriteStartElement("QueueID");
                            // The queue ID and numeric status are written as decimal text inside
                            // CDATA.
                            xmlWriter.WriteCData(string.Format("{0}", queue.queueID));
                            xmlWriter.WriteEndElement();

                            xmlWriter.WriteStartElement("QueueStatus");
                            xmlWriter.WriteCData(string.Format("{0}", queue.qStatus));
                            xmlWriter.WriteEndElement();

                            xmlWriter.WriteEndElement();

                        }
                    }
                    xmlWriter.WriteEndElement();
                    xmlWriter.WriteEndDocument();
                    xmlWriter.Flush();
                    xmlWriter.Close();
                }
            }
            catch (Exception ex)
            {
                // Any failure returns false and is logged. A partly written file can remain on
                // disk.
                result = false;
                App.logWriter.WriteLog(string.Format("XML Writer exception : {0}", ex.Message));
            }
            return result;
        }
    }
}
