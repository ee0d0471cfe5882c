/*
 * Edits the image shown for one artist entry and copies that image choice onto matching rows of
 * the media library. The constructor fills the form from the given entity and shows the file name
 * pattern used for artist images. OK rejects an empty name, then copies the image into the library
 * if it was replaced. It then writes the image's file name into the Logo column of Entity rows
 * matching the artist. The two check boxes widen that update from this library path to every
 * library, and to folders with the same name.
 */
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.IO;

namespace KaraokeShell
{
	/// <summary>
	/// Interaction logic for DialogArtistImage.xaml
	/// </summary>
	public partial class DialogArtistImage : MetroWindow
	{
		MediaEntityVM mediaEntity;

		public DialogArtistImage(MediaEntityVM entity)
		{
			this.mediaEntity = entity;
			this.InitializeComponent();
			txtArtistName.Text = entity.artistName;
			// For example, library path C:\Lib, artist Abba and key 42 give
			// C:\Lib\Images\Abba_42.jpg.
			txtFileName.Text = string.Format(@"{0}\Images\{1}_{2}.jpg", App.selectedLibrary.PathOnly, entity.artistName, mediaEntity.entityKey);
			cntImage.SetImage(entity.entityImagePath);
		}

		/// <summary>
		/// Doubles single quotes so a value can sit inside a quoted SQL literal, e.g. O'Brien
		/// becomes O''Brien; null is returned as null.
		/// </summary>
		static string SqlText(string value)
		{
			return value == null ? null : value.Replace("'", "''");
		}

		private void btnCancel_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = false;
			this.Close();
		}

		private async void btnOk_Click(object sender, RoutedEventArgs e)
		{
			// On an empty name the dialog stays open and nothing is written.
			if(txtArtistName.Text.IsEmpty())
			{
				await DialogManager.ShowMessageAsync(this, App.Trans("Update Error"), App.Trans("Can not update, the Artist Name is empty!"));
				return;
			}
			try
			{
				// If the image is unchanged, the existing image path is reused as it is.
				if(cntImage.imageChanged)
				{
					mediaEntity.entityImagePath = cntImage.CopyToLibrary(mediaEntity.artistName, App.mediaLibrary.Library, mediaEntity.entityKey, true);
					mediaEntity.UpdateImage();
				}
				// Only the file name is stored in Logo, not the full path.
				var imageFile = Path.GetFileName(mediaEntity.entityImagePath);
				// Checked matches artist rows (EntityType 1) across all libraries; otherwise LIKE
				// with a trailing % limits them to paths starting with this entity's library path.
				if(cbUpdateAll.IsChecked == true)
					App.mediaLibrary.ExecuteData("UPDATE Entity Set Logo='{0}' WHERE EntityType = 1 AND Description = '{1}' COLLATE NOCASE ".FormatWith(SqlText(imageFile), SqlText(mediaEntity.artistName)));
				else
					App.mediaLibrary.ExecuteData("UPDATE Entity Set Logo='{0}' WHERE EntityType = 1 AND Description = '{1}' COLLATE NOCASE AND LibraryPath LIKE '{2}%' COLLATE NOCASE ".FormatWith(SqlText(imageFile), SqlText(mediaEntity.artistName), SqlText(mediaEntity.libraryPath)));
				// Also tags folder rows (EntityType 0) whose Name equals the artist name, ignoring
				// case.
				if(cbFoldersAlso.IsChecked == true)
					App.mediaLibrary.ExecuteData("UPDATE Entity Set Logo='{0}' WHERE EntityType = 0 AND Name = '{1}' COLLATE NOCASE ".FormatWith(SqlText(imageFile), SqlText(mediaEntity.artistName)));
				this.DialogResult = true;
				this.Close();
			}
			catch(Exception e1)
			{
				// On failure the error is logged and the dialog stays open.
				App.WriteLog("Artist image bulk update error : {0}".FormatWith(e1.Message));
			}
		}

		private void btnSearchOnWeb_Click(object sender, RoutedEventArgs e)
		{
			// A null artist name is searched as an empty query.
			MediaHandler.ShellExec("http://www.google.com/search?q={0}&tbm=isch".FormatWith(Uri.EscapeDataString(mediaEntity.artistName ?? string.Empty)));
		}
	}
}
