/*
 * Static helpers for file names and files: finding the first unused indexed name next to a file,
 * deleting a file, copying the files that share a base name into another folder, and turning a
 * path into a file URL. Errors while naming and deleting are logged through App.WriteLog rather
 * than thrown, while copying lets exceptions through to the caller.
 */
using System;
using System.IO;

namespace KaraokeShell
{
	public class FileUtils
	{
		//--------------------------------------------
		// 중복되지 않는 파일명 생성
		//--------------------------------------------
		public static string GetNextIndexedFile(string sourceFile, bool deletePrevious = false)
		{
			try
			{
				string path = Path.GetDirectoryName(sourceFile);
				string extension = Path.GetExtension(sourceFile);
				string baseName = Path.GetFileNameWithoutExtension(sourceFile);

				int fileIndex = 0;
				string fileName = string.Empty;

				while (true)
				{
					// Candidates count up from 0 with a backslash separator, e.g. dir\rec.wav
					// tries dir\rec_0.wav, then dir\rec_1.wav, and stops at the first that does
					// not exist.
					fileName = "{0}\\{1}_{2}{3}".FormatWith(path, baseName, fileIndex++, extension);
					if (!File.Exists(fileName))
					{
						break;
					}

					if(deletePrevious)
					{
						// With deletePrevious, each existing candidate that is passed over is
						// queued in App.config.deleteFileList instead of being deleted here.
						App.config.deleteFileList.Add(fileName);  //다음에 지울 예정 리스트
					}
				}
				return fileName;
			}
			catch(Exception ex)
			{
				App.WriteLog("Creating indexed file name failed : {0}, Error : {1}".FormatWith(sourceFile, ex.Message));
			}
			// An empty string tells the caller that no name could be built.
			return "";
		}

		//--------------------------------------------
		// 파일삭제
		//--------------------------------------------
		public static bool FileDelete(string filePath)
		{
			bool success = false;
			try
			{
				// Returns true only when the file existed and was deleted; a missing file gives
				// false without logging.
				if (File.Exists(filePath))
				{
					File.Delete(filePath);
					success = true;
				}
			}
			catch (Exception ex)
			{
				App.WriteLog("Delete file error : {0}, Error : {1}".FormatWith(filePath, ex.Message));
			}
			return success;
		}

		//--------------------------------------
		// Copies the files sharing sourceFile's base name into targetDir, e.g. song.cdg brings
		// song.mp3; files already there are kept.
		//--------------------------------------
		public static void CopySameNameFiles(string sourceFile, string targetDir)
		{
			// The pattern base.* also matches sourceFile itself, so it is copied along with its
			// companions.
			foreach (string file in Directory.GetFiles(Path.GetDirectoryName(sourceFile), Path.GetFileNameWithoutExtension(sourceFile) + ".*"))
			{
				string targetFile = Path.Combine(targetDir, Path.GetFileName(file));
				if (!File.Exists(targetFile))
				{
					File.Copy(file, targetFile);
				}
			}
		}

		//--------------------------------------
		// 파일명에 슬래시를 바꾸고, 파일:/// 를 추가
		//--------------------------------------
		public static string FileToURL(string filePath)
		{
			filePath = filePath.Replace("\\", "/");
			filePath = "file:///" + filePath;
			return filePath;
		}
	}
}
