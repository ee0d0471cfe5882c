/*
 * Finds media files the library points to that no longer exist on disk. Run empties the
 * MissingFiles table, then walks the Entity tree from the root. It records there the key of each
 * missing file-backed entity and keeps the total in nMissingFileCount.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;

namespace KaraokeShell
{
	public class ProcessCheckMissingFiles : BaseProcess
	{
		public long nMissingFileCount = 0;
		
		public override void Run()
		{
			mediaLibrary = App.mediaLibrary;
			
			// Each check lists only what is missing now.
			mediaLibrary.ExecuteData("DELETE FROM MissingFiles");
			nMissingFileCount =  CheckMissingFiles(0);
			
			Close();
		}
		
		/// <summary>
		/// Returns the missing count for this subtree, adding each subfolder's result; on cancel it
		/// returns what has been counted so far.
		/// </summary>
		private long CheckMissingFiles(long parentKey=0, string libPath="")
		{
			long mssingFileCount = 0;
			string strSQL = "";
			
			strSQL = string.Format
						("SELECT EntityKey, EntityType, Name, Address, MediaType FROM Entity WHERE ParentKey={0}"
						,  parentKey);
			
			if(mediaLibrary.SelectData(strSQL))
			{		
				List<LibraryEntity> libEntityList = new List<LibraryEntity>();
				// Rows are buffered before recursing, since the nested queries go through the same
				// mediaLibrary.sqReader.
				while(mediaLibrary.sqReader.Read())
				{
					 if(IsCanceled()) {
					 	return mssingFileCount;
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
						return mssingFileCount;
					}
					
					if(libEntity.entityType == MediaLibrary.ENTITY_TYPE_FOLDER)
					{
						mssingFileCount += CheckMissingFiles(libEntity.entityKey, libPath + @"\"+ libEntity.Name);
					}
					else {
						
						StatusMessage(libPath);
						
						libEntity.Address = App.selectedLibrary.GetLibraryFilePath(libEntity.Address);
						
						// Only entities whose media type contains FILE in any case, such as File,
						// are checked against the disk; other media types are never counted.
						if(libEntity.mediaType.IndexOf("FILE", StringComparison.OrdinalIgnoreCase) > -1
							&& !File.Exists(libEntity.Address))
						{
							mssingFileCount++;
							
							mediaLibrary.ExecuteData(
										string.Format("INSERT INTO MissingFiles (EntityKey) VALUES ({0})"
										, libEntity.entityKey));
						}
						
					}
				}
			}
			return mssingFileCount;
		}
				
		
	}
}
