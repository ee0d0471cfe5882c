/*
 * Removes library entities from the Entity table, and optionally their files. Run calls
 * DeleteEntity for each key in entityList, with libInitPath as the library path that holds those
 * entities. Folders are emptied depth-first before their own rows go. deleteMode decides whether
 * each media file is kept, deleted or moved into movePath.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;

namespace KaraokeShell
{
	public class ProcessEntityDelete : BaseProcess
	{
		public int deleteMode = 0; // 0: db only, 1: file delete, 2: file move
		public string movePath = "";
		public string libInitPath = "";
		public IList<long> entityList = new List<long>();
		
		public override void Run()
		{
			mediaLibrary = App.mediaLibrary;
			 
			foreach(long entityKey in entityList)
			{
				DeleteEntity(entityKey, libInitPath);
			}
			
			Close();
		}
		
		/// <summary>
		/// The first call selects the entity itself, while recursive calls, with firstEntry false,
		/// select the children of a folder. Rows are buffered before recursion because the nested
		/// calls query through the same mediaLibrary.sqReader.
		/// </summary>
		public bool DeleteEntity(long entityKey, string libPath, bool firstEntry=true) {
			
			string strSQL = "";
			
			if(IsCanceled()) {
				return false;
			}
			
			if(firstEntry) {
				strSQL = string.Format(@"SELECT * FROM Entity WHERE EntityKey={0}", entityKey);
			}
			else {
				strSQL = string.Format(@"SELECT * FROM Entity WHERE ParentKey={0}", entityKey);
			}
			
			if(mediaLibrary.SelectData(strSQL)){
			
				List<LibraryEntity> libEntityList = new List<LibraryEntity>();
				
				while(mediaLibrary.sqReader.Read())
				{
					if(IsCanceled()) {
						break;
					}
					
						LibraryEntity libEntity = new LibraryEntity();		
						libEntity.entityKey = mediaLibrary.GetLong("EntityKey");
						libEntity.parentKey = mediaLibrary.GetLong("ParentKey");
						libEntity.Name = mediaLibrary.GetString("Name");
						libEntity.Address = mediaLibrary.GetString("Address");
						libEntity.entityType = mediaLibrary.GetInt("EntityType");
						libEntity.mediaType = mediaLibrary.GetString("MediaType");
					
					libEntityList.Add(libEntity);
				}
				
				foreach(LibraryEntity libEntity in libEntityList)
				{
					if(IsCanceled()) {
						break;
					}
					
					if(libEntity.entityType == MediaLibrary.ENTITY_TYPE_FOLDER)
					{
						DeleteEntity(libEntity.entityKey, libPath+@"\"+libEntity.Name, false);
						
						// Runs after the recursion, when the folder's files should be gone.
						// Directory.Delete here removes only an empty directory, so a folder still
						// holding other files is logged and kept on disk while its row is still
						// deleted.
						if(deleteMode == 1)
						{
							string folderOrgPath =  Path.Combine(App.selectedLibrary.PathOnly, "Files", libPath.TrimStart(new Char[]{'\\'}), libEntity.Name);
							
							if(Directory.Exists(folderOrgPath))
							{
								try {
									Directory.Delete(folderOrgPath);
									logWriter.WriteLog(string.Format("\tDELETED : {0}", folderOrgPath));
								}
								catch(Exception ex) {
									logWriter.WriteLog(string.Format("Directory delete error, Directory : {0}, Error : {1}", folderOrgPath, ex.Message));
								}
							}
						}
					}
					else if(libEntity.mediaType == "File") {
						try {
							libEntity.Address = App.selectedLibrary.GetLibraryFilePath(libEntity.Address);
							
							switch(deleteMode) {
								
								case 1 :
									File.Delete(libEntity.Address);
									logWriter.WriteLog(string.Format("\tDELETED : {0}", libEntity.Address));
									break;
									
								case 2 :
									
									// File.Move throws when a file of that name already exists in
									// movePath; the error is logged and the row is still deleted.
									File.Move(libEntity.Address, Path.Combine(movePath, Path.GetFileName(libEntity.Address)));
									logWriter.WriteLog(string.Format("\tMOVED : {0} to {1}", libEntity.Address, Path.Combine(movePath, Path.GetFileName(libEntity.Address))));
									break;
									
								default : break;
							}
						}
						catch(Exception ex) {
							logWriter.WriteLog(string.Format("Delete entity file [{0}] handling error, handle mode : {1}, Error : {2}", libEntity.Address, deleteMode, ex.Message));
						}
					}
					
					StatusMessage(libPath + @"\"+ libEntity.Name);
					
					// A cancel here keeps this entity's row even if its file was already deleted
					// or moved.
					if(IsCanceled()) {
						break;
					}
										
					mediaLibrary.ExecuteData(
						string.Format(@"DELETE FROM Entity WHERE EntityKey={0}", libEntity.entityKey));
				}
			}
			return false;
		}
	}
}
