/*
 * Keeps the set of connected guests keyed by their network address, and creates a guest on first
 * lookup until the configured remote limit is reached. Lookups by address read the dictionary
 * directly. Lookups by ParticipantKey scan it and fall back to one shared default participant, so
 * changes aimed at an unknown key land on that object. Admin, ban and vote flags are set per guest
 * or across the whole set. The set can also be written out as an XML report, most recently active
 * first, together with the media library's config and navigation nodes.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml;

namespace KaraokeShell
{
	public  class Participants
	{
		/// <summary>
		/// Keyed by address, so each address maps to at most one participant, and AddParticipant
		/// replaces any earlier entry for it.
		/// </summary>
		public IDictionary<string, Participant> participantsList = new Dictionary<string, Participant>();
		/// <summary>
		/// Returned by the key lookup when no guest matches; it is never added to participantsList.
		/// </summary>
		Participant defaultPerformer;
		
		public Participants()
		{
			defaultPerformer = new Participant();
		}
		
		/// <summary>
		/// An unknown address yields an empty string rather than a default name.
		/// </summary>
		public string GetName(string ipAddress)
		{
			string participantName = "";
			if(participantsList.ContainsKey(ipAddress))
				participantName = participantsList[ipAddress].name;
			return participantName;
		}
		
		
		/// <summary>
		/// An unknown address gets the configured default image instead.
		/// </summary>
		public string GetPicture(string ipAddress)
		{
			string ipPicture = App.config.defaultParticipantImage;
			if(participantsList.ContainsKey(ipAddress))
				ipPicture = participantsList[ipAddress].GetPicture(false);
			return ipPicture;
		}
		
		
		/// <summary>
		/// Builds the temp-folder path for an address's uploaded image: dots and colons become
		/// underscores and the upload's extension is kept, so an address written a.b.c.d with
		/// upload x.png maps to a_b_c_d.png in the temp folder. A later upload with the same
		/// extension maps to the same path.
		/// </summary>
		public static string GetImageFileName(string ipAddress, string uploadedFileName)
		{
			string imageFilePath = Path.Combine(App.config.envPathTemp,  ipAddress.Replace(".", "_").Replace(":", "_"));
			imageFilePath += Path.GetExtension(uploadedFileName);
			return imageFilePath;
		}

		/// <summary>
		/// Removing first lets a re-registered address take the new object; the result is always
		/// true.
		/// </summary>
		public bool AddParticipant(Participant participant)
		{
			if(participantsList.ContainsKey(participant.ipAddress))
				participantsList.Remove(participant.ipAddress);
			participantsList.Add(participant.ipAddress, participant);
			return true;
		}
		
		/// <summary>
		/// Returns the guest for this address, creating and registering a blank one on first
		/// contact; null means the guest limit refused a new address.
		/// </summary>
		public Participant GetParticipant(string ipAddress)
		{
			if(participantsList.ContainsKey(ipAddress))
				return participantsList[ipAddress];
			
			// The limit applies only when remoteCount is positive; with a limit of 3, a new
			// address is refused once 3 guests exist.
			if(App.config.remoteCount > 0 && participantsList.Count >= App.config.remoteCount)
				return null;
			
			Participant participant = new Participant();
			participant.ipAddress = ipAddress;
			participantsList.Add(participant.ipAddress, participant);
			
			return participant;
		}
		
		/// <summary>
		/// Scans linearly by ParticipantKey and never returns null, because a miss yields
		/// defaultPerformer.
		/// </summary>
		public Participant GetParticipant(int id)
		{
			foreach(KeyValuePair<string, Participant> entry in participantsList)
			{
				if(entry.Value.ParticipantKey == id)
					return entry.Value;
			}
				
			return defaultPerformer;
		}
		
		public bool IsExistingParticipant(string ipAddress)
		{
			return participantsList.ContainsKey(ipAddress);
		}
		
		/// <summary>
		/// The guest whose key matches the admin's key becomes the only admin, and every guest's
		/// adminLoginTry is reset; if no key matches, no guest ends up admin.
		/// </summary>
		public void SetAdmin(Participant admin)
		{
			foreach(KeyValuePair<string, Participant> entry in participantsList)
			{
				entry.Value.adminLoginTry = 0;
				entry.Value.isAdmin = (entry.Value.ParticipantKey == admin.ParticipantKey);
			}
		}
		
		/// <summary>
		/// The participant is resolved by key, so an unknown key renames the shared default
		/// participant instead.
		/// </summary>
		public void InvalidateName(int participantKey) {
			Participant participant = this.GetParticipant(participantKey);
			participant.name = App.config.defaultParticipantName;
		}
		
		public void InvalidatePicture(int participantKey) {
			Participant participant = this.GetParticipant(participantKey);
		 	participant.imageUploaded = false;
				participant.imageFileName = App.config.defaultParticipantImage;
		}
		
		/// <summary>
		/// Only the first guest with a matching key changes. Unbanning clears the status message;
		/// banning sets it and also queues a ban for that guest's address through the queue
		/// handler.
		/// </summary>
		public void BanState(int participantKey, Participant admin, bool ban)
		{
			foreach(KeyValuePair<string, Participant> entry in participantsList)
			{
				if(entry.Value.ParticipantKey == participantKey) {
					entry.Value.isBanned = ban;
					entry.Value.statusMsg = "";
					if(ban) {
						entry.Value.statusMsg = "Admin banned!";
						App.queueHandler.QueueBan(-1, admin, entry.Value.ipAddress);
					}
					break;
				}
			}
		}
		
		public void VoteAllowedState(int participantKey, bool vote)
		{
			Participant participant = this.GetParticipant(participantKey);
			participant.isVoteAllowed = vote;
		}

		public void VoteAllowedStateAll(bool vote)
		{
			foreach(KeyValuePair<string, Participant> entry in participantsList)
			{
				entry.Value.isVoteAllowed = vote;
			}
		}
		
		public void VotedReset()
		{
			foreach(KeyValuePair<string, Participant> entry in participantsList)
			{
				entry.Value.isVoted = false;
			}
		}
		
		/// <summary>
		/// Writes a report of all guests to xmlFile, and logs and returns false if any step throws.
		/// Inside the root, the Participants element holds the media library's config and
		/// navigation nodes first, then one Participant element per guest, with every value wrapped
		/// in CDATA.
		/// </summary>
		public bool ExportDataToXMLFile(string xmlFile, MediaLibrary mediaLibrary)
		{
			bool ret = true;
			
			// Most recently active guests come first.
			var orderedParticipants = from entry in participantsList orderby entry.Value.lastAccess descending select entry;
			
			try {
				using (XmlTextWriter xw = new System.Xml.XmlTextWriter(xmlFile, System.Text.Encoding.UTF8))
				{
					xw.WriteStartDocument();
					xw.WriteStartElement("MediaLibrary");
					
					xw.WriteStartElement("Participants");
					mediaLibrary.ExportConfigNodeToXMLFile(xw);
					mediaLibrary.ExportNavigationNodeToXMLFile(xw);
					
					foreach(KeyValuePair<string, Participant> entry in orderedParticipants)
					{
						xw.WriteStartElement("Participant");
							xw.WriteStartElement("ParticipantKey"); xw.WriteCData(entry.Value.ParticipantKey.ToString()); xw.WriteEndElement();
							xw.WriteStartElement("IsAdmin"); xw.WriteCData(entry.Value.isAdmin ? "1" : "0"); xw.WriteEndElement();
							xw.WriteStartElement("IsMasterRemote"); xw.WriteCData(entry.Value.isMasterRemote ? "1" : "0"); xw.WriteEndElement();
							// This inner element holds the display name and falls back to the
							// address when the name is empty.
							xw.WriteStartElement("Participant"); xw.WriteCData(entry.Value.name.IsEmpty() ? entry.Value.ipAddress : entry.Value.name); xw.WriteEndElement();
							xw.WriteStartElement("IpAddress"); xw.WriteCData(entry.Value.ipAddress); xw.WriteEndElement();
							xw.WriteStartElement("IsBanned"); xw.WriteCData(entry.Value.isBanned ? "1" : "0"); xw.WriteEndElement();
							xw.WriteStartElement("StatusMsg"); xw.WriteCData(entry.Value.statusMsg); xw.WriteEndElement();
							xw.WriteStartElement("Status"); xw.WriteCData(entry.Value.isBanned ? "Banned" : "Active"); xw.WriteEndElement();
							xw.WriteStartElement("ParticipantPicture"); xw.WriteCData(entry.Value.GetPicture(true)); xw.WriteEndElement();
							xw.WriteStartElement("LastAccess"); xw.WriteCData(entry.Value.lastAccess.ToString()); xw.WriteEndElement();
							// The mm\:ss format shows only the minutes and seconds components, so
							// an idle time of 1 h 5 min 3 s is written as 05:03.
							xw.WriteStartElement("IdleTime"); xw.WriteCData(DateTime.Now.Subtract(entry.Value.lastAccess).ToString(@"mm\:ss")); xw.WriteEndElement();
							xw.WriteStartElement("QueueRequests"); xw.WriteCData(entry.Value.queueRequests.ToString()); xw.WriteEndElement();
							xw.WriteStartElement("LastVote"); xw.WriteCData(entry.Value.lastVotePoint.ToString()); xw.WriteEndElement();
							xw.WriteStartElement("LastPlayedSong"); xw.WriteCData(entry.Value.lastPlayedSong); xw.WriteEndElement();
							xw.WriteStartElement("LastPlayedTime"); xw.WriteCData(entry.Value.lastPlayedTime.ToString()); xw.WriteEndElement();
							xw.WriteStartElement("Searched"); xw.WriteCData(entry.Value.prevSearchKeyword); xw.WriteEndElement();
							xw.WriteStartElement("DeviceInfo"); xw.WriteCData(entry.Value.deviceInfo); xw.WriteEndElement();
						xw.WriteEndElement();
					}
					
					xw.WriteEndElement();
					xw.WriteEndElement();
					xw.WriteEndDocument();
					xw.Flush();
					xw.Close();
				}
			}
			catch(Exception ex) {
				ret = false;
				App.logWriter.WriteLog(string.Format("XML Writer exception : {0}", ex.Message));
			}
			
			return ret;
		}
	}
}
