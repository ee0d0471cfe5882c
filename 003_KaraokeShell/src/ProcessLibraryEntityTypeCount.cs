/*
 * Tallies the library's contents into libStats by walking the Entity tree from the root. Folders
 * add to Folder and to a Folder Type key for their media type. Other entities add to Entities and
 * to an Entity Type key. When they have an address, they also add to a key named by the
 * upper-cased file extension, such as .MP3.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;

namespace KaraokeShell
{
	public class ProcessLibraryEntityTypeCount : BaseProcess
	{
		public Dictionary<string, int> libStats = new Dictionary<string, int>();
		
		public override void Run()
		{
			mediaLibrary = App.mediaLibrary;
			 
			
			this.libStats.Clear();
			
			LibraryStats(0);
			
			Close();
		}
		
		/// <summary>
		/// Adds one to the tally for statType, starting it at 1. Blank keys are ignored, so
		/// addresses without an extension add nothing.
		/// </summary>
		private void LibraryStatsCount(string statType) {
			if(string.IsNullOrWhiteSpace(statType))
				return;
			
			if(libStats.ContainsKey(statType)) {
				libStats[statType] = libStats[statType] + 1;
			}
			else {
				libStats.Add(statType, 1);
			}
		}
		
		private void LibraryStats(long parentKey = 0, string libPath="")
		{
			string strSQL = "";
			
			strSQL = string.Format
						("SELECT EntityKey, EntityType, Name, Address, MediaType FROM Entity WHERE ParentKey={0}"
						,  parentKey);
			
			if(mediaLibrary.SelectData(strSQL))
			{		
				List<LibraryEntity> libEntityList = new List<LibraryEntity>();
				while(mediaLibrary.sqReader.Read())
				{
					 // A cancel leaves libStats with the counts reached so far.
					 if(IsCanceled()) {
					 	return;
					 }
					 
					LibraryEntity libEntity = new LibraryEntity();		
					libEntity.entityKey = mediaLibrary.GetLong("EntityKey");
					libEntity.entityType = mediaLibrary.GetInt("EntityType");
					libEntity.Name = mediaLibrary.GetString("Name");
					libEntity.Address = mediaLibrary.GetString("Address");
					libEntity.mediaType = mediaLibrary.GetString("MediaType");
					
					libEntityList.Add(libEntity);
				}
				
				foreach(LibraryEntity libEntity in libEntityList)
				{
					
					if(IsCanceled()) {
						return;
					}
					
					if(libEntity.entityType == MediaLibrary.ENTITY_TYPE_FOLDER)
					{
						LibraryStatsCount("Folder");
						LibraryStatsCount(string.Format("Folder Type - {0}", libEntity.mediaType));
						
						LibraryStats(libEntity.entityKey, libPath + @"\"+ libEntity.Name);
					}
					else {
						StatusMessage(libPath);
						
						LibraryStatsCount("Entities");
						LibraryStatsCount(string.Format("Entity Type - {0}", libEntity.mediaType));
						
						if(!string.IsNullOrWhiteSpace(libEntity.Address)) {
							libEntity.Address = App.config.GetLibraryFilePath(libEntity.Address);
							// Upper-casing makes .mp3 and .MP3 share one key.
							libEntity.Address = libEntity.Address.ToUpper();
						
							LibraryStatsCount(Path.GetExtension(libEntity.Address));
						}
						
					}
				}
				
			}
	
		}
	}
}
