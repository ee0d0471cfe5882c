using System;
using System.Collections.Generic;
using System.Collections;
using System.Windows;
using System.IO;

namespace KaraokeShell
{
    /// <summary>
    /// Session state for one connected singer: their identity, voting, and the last browse and
    /// search context.
    /// </summary>
    public class Participant
    {
        public int ParticipantKey;
        public int libraryKey = 0;
        public bool isAdmin = false;
        public bool isMasterRemote = false;
        public bool isVoted = false;
        public bool isVoteAllowed = true;
        public int point = 0;
        public string ipAddress = "";
        public string name = "";
        public bool imageUploaded = false;
        public string imageFileName = "";
        public int imageID = 0;
        public string deviceInfo = "";
        public bool isBanned = false;
        public string viewAs = "";
        public string sortAs = "";
        public bool searchInCurrent = true;
        public string statusMsg = string.Empty;
        public string notificationMessage = string.Empty;
        public string lastPlayedSong = string.Empty;
        public DateTime lastPlayedTime = DateTime.Now;
        public int adminLoginTry = 0;
        public long prevFolderKey = -1;
        public int prevLibraryKey = 0;
        public string lastSearchPath = string.Empty;
        public string prevFolderPath = string.Empty;
        public int prevFolderCount = 0;
        public int prevSearchCount = 0;
        public string prevSearchKeyword = string.Empty;
        public string prevSearchIn = string.Empty;
        public string prevSearchQuery = string.Empty;
        public string prevSortAs = string.Empty;
        public int queueRequests = 0;
        public DateTime lastAccess = DateTime.Now;
        public int lastVotePoint = 0;

        /// <summary>
        /// A static counter shared by all instances without locking, so keys are unique only when
        /// participants are created from one thread at a time.
        /// </summary>
        public static int participantCounter = 0;

        public Participant()
        {
            ParticipantKey = ++participantCounter;
            name = App.config.defaultParticipantName;
            imageFileName = App.config.defaultParticipantImage;
            // Voting is allowed when the AllVote setting is greater than zero.
            isVoteAllowed = App.config.GetConfigInt("/Configuration/Scoring/AllVote") > 0;
        }

        //Return participant image filename with path
        public string GetImageFileName(string uploadedFileName)
        {
            string pict = Path.Combine(App.config.envPathTemp, ipAddress.Replace(".", "_").Replace(":", "_"));
            pict += ".jpg";
            pict = FileUtils.GetNextIndexedFile(pict, false);

            return pict;
        }

        // Return participant image, or the default one if none is set
        public string GetPicture(bool isWeb = false)
        {
            string pict = imageFileName;
            if (string.IsNullOrWhiteSpace(pict)) {
                pict = App.config.defaultParticipantImage;
            }
            if (isWeb) {
                // The web form is a root-relative URL of the stored path ("/" separators), which the
                // web remote serves from Temp (uploads) or the template folder (the default picture).
                pict = Configuration.GetRelativeURL(pict);
            }
            return pict;
        }

        // Check if participantis provide information needed before processed in queue
        public bool IsInfoProvided()
        {

            // The setting is enabled
            if (App.config.GetConfigInt("Configuration/Queue/RequestName") != 0) {

                // Check if name is blank or generic
                if (string.IsNullOrWhiteSpace(name) || (name == App.config.defaultParticipantName)) {
                    return false;
                }

            }

            // The setting is enabled
            if (App.config.GetConfigInt("Configuration/Queue/RequestPicture") != 0) { 

                // Check if image was ever provided
                if (!imageUploaded) {
                    return false;
                } 

            }

            return true;
        }
    }
}
