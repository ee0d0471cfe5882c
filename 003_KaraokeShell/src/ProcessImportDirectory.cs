/*
 * Imports a directory tree of media files into the library beneath parentKey. When
 * importSubFolders is set, ImportDirectory recurses into subfolders first, mirroring each as a
 * library folder if copyFolders is set. It then filters the folder's own files by extension and
 * name pattern, optionally copies them into the library's Files folder, and creates a media entity
 * for each one not already present. isTestMode runs the same walk and logging without touching the
 * database or disk, and nImportedFiles counts what was, or would have been, imported.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace KaraokeShell
{
	class ProcessImportDirectory : BaseProcess
	{
		public string importLibPath = "";
		public string importDirPath = "";
		
		public bool? importSubFolders = true;
		public bool? copyFolders = true;
		public bool? copyToLib = false;
		/// <summary>
		/// The extension filter is matched by substring search. With mp3;cdg, an extension of mp or
		/// 3 also passes, and a file without an extension always passes, since searching for an
		/// empty string finds position 0.
		/// </summary>
		public string fileExtLike ="";
		/// <summary>
		/// A regular expression tested against the file name without its extension; a blank value
		/// imports every name.
		/// </summary>
		public string fileNamesLike = "";
		public bool? copySameNameFiles = true;
	
		public bool? duplicateFilter = true;
		
		public int nImportedFiles = 0;
		public long parentKey = 0;
		public bool isTestMode = false;
		
		public string playerID = string.Empty;
		public string playerParams = string.Empty;
		
		public override void Run()
		{
			mediaLibrary = App.mediaLibrary;

			ImportDirectory(parentKey, this.importLibPath, this.importDirPath);
			
			Close();
		}
		
		
		public bool ImportDirectory(long parentKey, string libraryPath, string importPath)
		{
			bool retValue = false;
			string importFilePath = "";
			
			try {
				if(this.IsCanceled()) {
					return false;
				}
				
				logWriter.WriteLog(string.Format("Importing from path - {0}", importPath));			
				
				if(importSubFolders==true)
				{
					string[] subFolderList = Directory.GetDirectories(importPath);
					
					for(int i = 0; i < subFolderList.Length; i++)
					{
						if( this.IsCanceled())
							break;
						
						string subLibPath = libraryPath;
						string folderName = Path.GetFileName(subFolderList[i]);
						
						long nParentKey = parentKey;
						importFilePath = subFolderList[i];
							
						// Without copyFolders, files found in subfolders are imported straight
						// into the current parent folder.
						if(copyFolders==true)
						{
							subLibPath = libraryPath + @"\" + folderName;
							
							if(copyToLib == true) {
								importFilePath = Path.Combine(
									App.selectedLibrary.PathOnly, 
									@"Files" ,
									subLibPath.TrimStart(new Char[]{'\\'})
								);
							}
							
							logWriter.WriteLog(string.Format("\t Creating library folder - {0}", subLibPath));

							if(!isTestMode) {
								// An existing library folder with the same name under this parent
								// is reused instead of duplicated.
								if(mediaLibrary.SelectSingleEntity(string.Format("SELECT * FROM Entity WHERE ParentKey = {0} AND Name = '{1}'", parentKey, mediaLibrary.EscapeSQLData(folderName))))
								{
									nParentKey = mediaLibrary.GetLong("EntityKey");
								}
								else {
									var folderEntity = new MediaEntityVM { parentKey = parentKey
										, mediaName = folderName, entityType = MediaLibrary.ENTITY_TYPE_FOLDER
										, mediaType = "Folder", libraryPath = libraryPath
										, mediaPlayer = this.playerID
										, playerParams = this.playerParams
									};
										
									nParentKey = folderEntity.Create();
									
									// A failed folder create cancels the whole import.
									if(nParentKey < 0) {
										this.isCanceled = true;
										return false;
									}
								}
							}
						}
						
						if(nParentKey >= 0){
							ImportDirectory(nParentKey, subLibPath, subFolderList[i]);
						}
					}
				}

				string sImportableExts = fileExtLike;
				
				// The imported folder's name becomes the artist of every file in it.
				string artistName = Path.GetFileName(importPath);
				
				string[] files = Directory.GetFiles(importPath, "*.*");
				for(int j=0; j <files.Length; j++)
				{
					if(this.IsCanceled())
						break;
					
					importFilePath = files[j];
					
					string importFileName = Path.GetFileName(importFilePath);
					string importFileExt = Path.GetExtension(importFilePath).TrimStart(new Char[]{'.'});
					string importFileNameNoExt = Path.GetFileNameWithoutExtension(importFilePath);
					string importFileDir = Path.GetDirectoryName(importFilePath);
					
					logWriter.WriteLog("");
					logWriter.WriteLog(string.Format("\t Importing media [{0}]", importFileName));
					
					if(sImportableExts.IndexOf(importFileExt, StringComparison.OrdinalIgnoreCase) < 0) {
						logWriter.WriteLog(string.Format("\t SKIPPED : the file extention not in the list - {0}", importFileName));
					}
					else if(!string.IsNullOrWhiteSpace(fileNamesLike)
						&& !Regex.IsMatch(importFileNameNoExt, fileNamesLike)) {		

						logWriter.WriteLog(string.Format("\t SKIPPED : the file name does not match - {0}", importFileNameNoExt));
					}
					else {
							
						try {
							if(copyToLib==true) {
								
								string libFileDir = Path.Combine(
									App.selectedLibrary.PathOnly, 
									@"Files" ,
									libraryPath.TrimStart(new Char[]{'\\'})
								);
								
								if(!Directory.Exists(libFileDir)) {
									logWriter.WriteLog(string.Format("\t Creating directory - {0}", libFileDir));
									if(!isTestMode)
										Directory.CreateDirectory(libFileDir);
								}
								
								
								if(copySameNameFiles == true) {
									// Copies every file sharing the base name, so Song.mp3 brings
									// Song.cdg along. If a companion is reached again in its own
									// turn of the loop, the second copy is skipped because
									// CopyFile never overwrites.
									string[] sameNameFile = Directory.GetFiles(importFileDir, importFileNameNoExt+ ".*");
									
									foreach(string file in sameNameFile){
										CopyFile(file, Path.Combine(libFileDir, Path.GetFileName(file)));
									}
								}
								else {
									CopyFile(files[j], Path.Combine(libFileDir, importFileName));
								}
							}
							
							// With copyToLib, the stored address is the library-relative path, so
							// libraryPath \Pop\Abba and Song.mp3 give Pop\Abba\Song.mp3; otherwise
							// it stays the full source path.
							if(copyToLib==true) {
								importFilePath = Path.Combine(
									libraryPath.TrimStart(new Char[]{'\\'}), 
									importFileName
								);
							}
							
							// Any entity anywhere in the library with the same Address counts as a
							// duplicate.
							if(duplicateFilter==true && mediaLibrary.GetCount(string.Format("SELECT count(*) FROM Entity WHERE Address='{0}'", mediaLibrary.EscapeSQLData(importFilePath))) > 0 ) {
								
								logWriter.WriteLog(string.Format("\t SKIPPED : Media exists in library : {0}", importFilePath));
								continue;
							}
							else {
								StatusMessage(importFilePath);
								
								logWriter.WriteLog(string.Format("\t IMPORTED : - {0}", importFileName));
							
								if(!isTestMode) {
									
									var mediaEntity = new MediaEntityVM {
										parentKey = parentKey , mediaName = importFileNameNoExt, artistName = artistName
										, mediaPath = importFilePath,	entityType = MediaLibrary.ENTITY_TYPE_MEDIA, mediaType = "File"
										, libraryPath = libraryPath
										, mediaPlayer = this.playerID
										, playerParams = this.playerParams
									};
									
									long entityKey = mediaEntity.Create();
									
									if(entityKey < 0)
									{
										Close();
										return false;
									}
								}
								
									nImportedFiles++;
							}
						}
						catch(Exception ex) {
							logWriter.WriteLog(string.Format("Folder import error : {0}", ex.Message));
						}
						
						// Becomes true once any file in this folder passed both filters, whether
						// or not it was then imported; subfolder results do not affect it.
						retValue = true;
					}
					
				}
				
			}
			catch(Exception ex) {
				logWriter.WriteLog(string.Format("Folder import error : {0}", ex.Message));
			}
			return retValue;
		}
		
		/// <summary>
		/// Never overwrites: an existing target is logged and left as it is.
		/// </summary>
		private void CopyFile(string origPath, string destPath) {
			if(!File.Exists(destPath)) {
				logWriter.WriteLog(string.Format("\t Copying file to library directory, from [{0}] to [{1}]", origPath, destPath));
				if(!isTestMode)
					File.Copy(origPath, destPath, false);
			}
			else {
				logWriter.WriteLog(string.Format("\t COPY SKIPPED : Target file exists - {0}", destPath));
			}
		}
	}
	
}
