/*
 * Sets one player and its parameters on a library folder and everything beneath it. Run walks the
 * Entity tree depth-first from folderKey and updates every media entity it meets. Each folder is
 * updated once its children are done, so the starting folder comes last.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;

namespace KaraokeShell
{
	public class ProcessChangeFolderPlayer : BaseProcess
	{
		public long folderKey = 0;
		public string playerID = "";
		public string playerParams = "";
		
		public override void Run()
		{
			mediaLibrary = App.mediaLibrary;
			
			ChangeFolderPlayer(folderKey);
			
			Close();
		}
		
		/// <summary>
		/// Children are copied out of mediaLibrary.sqReader before any recursion or update, because
		/// the nested calls query through that same reader. Canceling returns at once and leaves
		/// the subtree partly updated; libPath only feeds the status message.
		/// </summary>
		private void ChangeFolderPlayer(long parentKey=0, string libPath="")
		{
			string strSQL = "";
			
			strSQL = string.Format
						("SELECT EntityKey, EntityType, Name FROM Entity WHERE ParentKey={0}"
						,  parentKey);
			
			if(mediaLibrary.SelectData(strSQL))
			{		
				List<LibraryEntity> libEntityList = new List<LibraryEntity>();
				while(mediaLibrary.sqReader.Read())
				{
					 if(IsCanceled()) {
					 	return;
					 }
					 
					LibraryEntity libEntity = new LibraryEntity();		
					libEntity.entityKey = mediaLibrary.GetLong("EntityKey");
					libEntity.entityType = mediaLibrary.GetInt("EntityType");
					libEntity.Name = mediaLibrary.GetString("Name");
					
					libEntityList.Add(libEntity);
				}
				
				foreach(LibraryEntity libEntity in libEntityList)
				{
					
					if(IsCanceled()) {
						return;
					}
					
					StatusMessage(libPath);
					
					if(libEntity.entityType == MediaLibrary.ENTITY_TYPE_FOLDER)
					{
						ChangeFolderPlayer(libEntity.entityKey, libPath + @"\"+ libEntity.Name);
					}
					else {
						
						mediaLibrary.ExecuteData(
							string.Format("UPDATE Entity SET Player = '{0}',  PlayerParams='{1}' WHERE EntityKey = {2}"
							, mediaLibrary.EscapeSQLData(playerID), mediaLibrary.EscapeSQLData(playerParams), libEntity.entityKey));
					}
				}
			}
	
			mediaLibrary.ExecuteData(
							string.Format("UPDATE Entity SET Player = '{0}',  PlayerParams='{1}' WHERE EntityKey = {2}"
							, mediaLibrary.EscapeSQLData(playerID), mediaLibrary.EscapeSQLData(playerParams), parentKey));
		}
				
	}
	
}
