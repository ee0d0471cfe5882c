/*
 * Zips the selected library's folder and the configuration file into one archive chosen by the
 * user. GetBackupFileName must run first to fill backupFilename. Run then builds the archive and
 * reports each entry name through the status messages, and both progress handlers stop the zip
 * when the process is canceled.
 */
using System;
using System.IO;
using Ionic.Zip;


namespace KaraokeShell
{
	public class ProcessBackupLibrary : BaseProcess
	{
		public string backupFilename = "";
	
		public override void Run()
		{
			if(!string.IsNullOrWhiteSpace(backupFilename))
			{
				using (ZipFile zip = new ZipFile())
				{	
					zip.AddProgress += new EventHandler<AddProgressEventArgs>(AddProgressHandler);
					zip.SaveProgress += new EventHandler<SaveProgressEventArgs>(SaveProgressHandler);
					
					// The library folder goes under a Library folder in the archive, and the
					// config file goes at its root.
					zip.AddDirectory(App.selectedLibrary.PathOnly, "Library");
					zip.AddFile(App.config.configFile, "");
					zip.Save(backupFilename);
				}
			}
			Close();
		}
		
	 	private void AddProgressHandler(object sender, AddProgressEventArgs e)
		{
			if(e.EventType == ZipProgressEventType.Adding_AfterAddEntry)
			{
				StatusMessage(e.CurrentEntry.FileName);
			}
				
			if(this.IsCanceled())
				e.Cancel = true;
	    }
	 
	    private void SaveProgressHandler(object sender, SaveProgressEventArgs e)
	   {
			if(e.EventType == ZipProgressEventType.Saving_BeforeWriteEntry)
			{
				StatusMessage(e.CurrentEntry.FileName);
			}
	
			if(this.IsCanceled())
				e.Cancel = true;
	    }
		
		/// <summary>
		/// Returns false when the dialog is dismissed or throws; on OK it stores the path and
		/// remembers the chosen folder for the next backup.
		/// </summary>
		public bool GetBackupFileName()
		{
			bool retVal = true;

			try {
				System.Windows.Forms.SaveFileDialog saveFileDialog = new System.Windows.Forms.SaveFileDialog();
				saveFileDialog.AddExtension = true;
				saveFileDialog.DefaultExt = "zip";
				saveFileDialog.FileName = string.Format("KaraokeShell_LibraryBackup_{0}.zip", DateTime.Now.ToString("yyyyMMdd"));
				saveFileDialog.OverwritePrompt = true;
				saveFileDialog.InitialDirectory = App.config.GetSetting("BackupLibrary", "LibraryPath", "");
				
				if (saveFileDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
					return false;
		
				App.config.SaveSetting("BackupLibrary", "LibraryPath", Path.GetDirectoryName(saveFileDialog.FileName));
				
				this.backupFilename = saveFileDialog.FileName;
				
			}
			catch(Exception ex) {
				retVal = false;
				logWriter.WriteLog(string.Format("Backup error : {0}", ex.Message));
			}
			
			return retVal;
		}
	}
	
}
