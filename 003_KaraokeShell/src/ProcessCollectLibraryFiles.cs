/*
 * Gathers a library's media files into its own Files folder. Run walks the Entity tree from the
 * root. Each file-backed entity whose file exists but lies outside the folder matching its library
 * path is copied there with its same-name companions, and its Address is rewritten to the new
 * relative path. nCollectedFileCount ends up as the number of entities repointed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;

namespace KaraokeShell
{
	public class ProcessCollectLibraryFiles : BaseProcess
	{
		public long nCollectedFileCount = 0;
		
		public override void Run()
		{
			mediaLibrary = App.mediaLibrary;
			
			nCollectedFileCount =  CollectLibraryFiles(0);
			
			Close();
		}
		
		/// <summary>
		/// Copies each existing media file into the library folder matching its place in the tree
		/// and points the entity at its path relative to the library's Files folder.
		/// </summary>
		private long CollectLibraryFiles(long parentKey=0, string libPath="")
		{
			long collectedFileCount = 0;
			
			string strSQL = "";
			
			strSQL = string.Format
						("SELECT EntityKey, EntityType, Name, Address, MediaType FROM Entity WHERE ParentKey={0}"
						,  parentKey);
			
			if(mediaLibrary.SelectData(strSQL))
			{		
				List<LibraryEntity> libEntityList = new List<LibraryEntity>();
				while(mediaLibrary.sqReader.Read())
				{
					 // A cancel while reading rows gives 0 for this folder, while a cancel later
					 // in the loop returns the count so far.
					 if(IsCanceled()) {
					 	return 0;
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
						return collectedFileCount;
					}
					
					if(libEntity.entityType == MediaLibrary.ENTITY_TYPE_FOLDER)
					{
						collectedFileCount += CollectLibraryFiles(libEntity.entityKey, libPath + @"\"+ libEntity.Name);
					}
					else {
						
						StatusMessage(libPath);
				
						// A failure for one file is logged, and the walk moves on to the next
						// entity.
						try {
							
							if(libEntity.mediaType.IndexOf("FILE", StringComparison.OrdinalIgnoreCase) > -1)
							{
								libEntity.Address = App.selectedLibrary.GetLibraryFilePath(libEntity.Address);
								
								if(File.Exists(libEntity.Address))
								{
									// For libPath \Pop\Abba this gives the library folder's
									// Files\Pop\Abba. The leading backslash is trimmed so that
									// Path.Combine does not treat that part as rooted and drop the
									// earlier parts.
									string destLibFilePath = Path.Combine(App.selectedLibrary.PathOnly, "Files", libPath.TrimStart(new Char[]{'\\'}));
				
									string origFilePath = Path.GetDirectoryName(libEntity.Address);
									
									// A file already in its target folder is left alone and not
									// counted; the comparison is an exact string match.
									if(destLibFilePath !=  origFilePath)
									{
										string destFilePath = Path.Combine(destLibFilePath, Path.GetFileName(libEntity.Address));
										
										if(!Directory.Exists(destLibFilePath))
										{
											Directory.CreateDirectory(destLibFilePath);
										}
										
										// An existing file at the destination is kept, not
										// overwritten, yet the entity is still repointed to it.
										if(!File.Exists(destFilePath))
										{
											File.Copy(libEntity.Address, destFilePath);
										}
										// Files sharing the base name are copied along, as the import's
										// "Copy files with same name" does.
										FileUtils.CopySameNameFiles(libEntity.Address, destLibFilePath);
										
										collectedFileCount++;
										
										destFilePath = App.selectedLibrary.GetLibraryRelativePath(destFilePath);
										
										mediaLibrary.ExecuteData(
											string.Format("UPDATE Entity SET Address = '{1}' WHERE EntityKey = {0}"
										, libEntity.entityKey, mediaLibrary.EscapeSQLData(destFilePath)));
										
										logWriter.WriteLog(string.Format("\tCOPIED : File [{0}], To  [{1}]"
											, libEntity.Address, destFilePath));
									}
								}
								else {
									logWriter.WriteLog(string.Format("\tERROR : File does not exists for [{0}\\{1}], missing file : [{2}]"
											, libPath, libEntity.Name, libEntity.Address));
								}
							}
						}
						catch(Exception ex) {
							logWriter.WriteLog(string.Format("\tERROR : File copy error : {0}, File : {1}", ex.Message, libEntity.Address));
						}
						
					}
				}
			}
			return collectedFileCount;
		}
		
		
	}
}
