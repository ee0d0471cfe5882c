/*
 * Lets the user preview and then apply a batch rename to media names or to artist names.
 * Candidates come either from a folder's subtree in the library database, descending into
 * subfolders, or from selected grid items whose entityType is above zero. Test recomputes each
 * candidate's RenamedAs from the chosen replace, case or regex rule and collects the changed rows
 * into the affected list. Every option change clears isTested, and Rename refuses to run until a
 * test has been done; after confirmation it runs Test again and hands the list to ProcessRenamer
 * inside a wait dialog.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Globalization;
using System.Media;
using System.Text.RegularExpressions;
using System.Windows;
using System.Data.SQLite;
using System.Windows.Controls;
using System.ComponentModel;
using System.Collections;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;

namespace KaraokeShell
{
	public partial class DialogRenamer : MetroWindow
	{
		/// <summary>
		/// Set after a test run and cleared by every option change, so Rename only proceeds when
		/// the preview matches the current settings.
		/// </summary>
		private bool isTested;
		/// <summary>
		/// When true, the rules read OriginalArtist instead of OriginalName; the song and artist
		/// check handlers set it.
		/// </summary>
		private bool renameArtist;
		private long folderKey;
		private ObservableCollection<RenamerMediaVM> RenameMediaList { get { return _renameList; } }
		private ObservableCollection<RenamerMediaVM> AffectedMediaList { get { return _affectedList; } }
		private ObservableCollection<RenamerMediaVM> _renameList = new ObservableCollection<RenamerMediaVM>();
		private ObservableCollection<RenamerMediaVM> _affectedList = new ObservableCollection<RenamerMediaVM>();
		/// <summary>
		/// Next one-based row number, shared by recursive loads so rows are numbered continuously
		/// across subfolders.
		/// </summary>
		int listIndex = 1;

		#region Load
		public DialogRenamer(long parentKey)
		{
			folderKey = parentKey;
			InitializeComponent();
			LoadRenameMedias(parentKey);
			dgOriginal.ItemsSource = RenameMediaList;
			dgAffected.ItemsSource = AffectedMediaList;
		}

		public DialogRenamer(IList selectedItems)
		{
			InitializeComponent();
			for (int i = 0; i < selectedItems.Count; i++)
			{
				MediaEntityVM item = (MediaEntityVM)selectedItems[i];
				if (item.entityType > 0)
				{
					_renameList.Add(new RenamerMediaVM
					{
						EntityKey = item.entityKey,
						ListIndex = listIndex++,
						OriginalName = item.mediaName,
						OriginalArtist = item.artistName,
						RenamedAs = string.Empty,
						IsAffected = false
					});
				}
			}

			dgOriginal.ItemsSource = RenameMediaList;
			dgAffected.ItemsSource = AffectedMediaList;
		}

		public void LoadRenameMedias(long parentKey)
		{
			// All rows are copied into a list before recursing, because the recursive call issues
			// its own SelectData on the same mediaLibrary whose sqReader this loop reads.
			if (App.mediaLibrary.SelectData(string.Format("SELECT EntityKey, EntityType, Name, Description FROM Entity WHERE ParentKey={0}", parentKey)))
			{
				List<LibraryEntity> libraryItems = new List<LibraryEntity>();
				while (App.mediaLibrary.sqReader.Read())
				{
					var libraryItem = new LibraryEntity();
					libraryItem.entityKey = App.mediaLibrary.GetLong("EntityKey");
					libraryItem.entityType = App.mediaLibrary.GetInt("EntityType");
					libraryItem.Name = App.mediaLibrary.GetString("Name");
					libraryItem.Description = App.mediaLibrary.GetString("Description");
					libraryItems.Add(libraryItem);
				}

				foreach (var libraryItem in libraryItems)
				{
					// Folders are descended into depth-first; every other entity becomes a row, so
					// the list covers files from the whole subtree.
					if (libraryItem.entityType == MediaLibrary.ENTITY_TYPE_FOLDER)
					{
						LoadRenameMedias(libraryItem.entityKey);
					}
					else
					{
						_renameList.Add(new RenamerMediaVM
						{
							EntityKey = libraryItem.entityKey,
							ListIndex = listIndex++,
							OriginalName = libraryItem.Name,
							OriginalArtist = libraryItem.Description,
							RenamedAs = string.Empty,
							IsAffected = false
						});
					}
				}
			}
		}
		#endregion

		#region Buttons

		private void btnCancel_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = false;
			this.Close();
		}

		private void btnRenameTest_Click(object sender, RoutedEventArgs e)
		{
			Test();
			isTested = true;
		}

		public void Test()
		{
			TextInfo textInfo = CultureInfo.CurrentCulture.TextInfo;
			var newName = string.Empty;
			_affectedList.Clear();
			foreach (var o in _renameList)
			{
				o.IsAffected = false;
				// Each row starts again from its original text, so repeated tests never compound
				// earlier results.
				newName = renameArtist ? o.OriginalArtist : o.OriginalName;
				o.RenamedAs = newName;
				try
				{
					if ((bool)rbReplace.IsChecked)
					{
						// Index 0 replaces a leading match; for example, "The Song" with From "The
						// " and With "" becomes "Song". Index 1 replaces a trailing match, and any
						// other index replaces every occurrence.
						if (cbReplacePosition.SelectedIndex == 0)
						{
							if (newName.Length >= txtReplaceFrom.Text.Length && newName.Substring(0, txtReplaceFrom.Text.Length) == txtReplaceFrom.Text)
							{
								o.RenamedAs = txtReplaceWith.Text + newName.Substring(txtReplaceFrom.Text.Length);
								o.RenamedAs = o.RenamedAs.Trim();
							}
						}
						else if (cbReplacePosition.SelectedIndex == 1)
						{
							if (newName.Length >= txtReplaceFrom.Text.Length && newName.Substring(newName.Length - txtReplaceFrom.Text.Length) == txtReplaceFrom.Text)
							{
								o.RenamedAs = newName.Substring(0, newName.Length - txtReplaceFrom.Text.Length) + txtReplaceWith.Text;
								o.RenamedAs = o.RenamedAs.Trim();
							}
						}
						else
						{
							o.RenamedAs = newName.Replace(txtReplaceFrom.Text, txtReplaceWith.Text);
							o.RenamedAs = o.RenamedAs.Trim();
						}
					}
					else if ((bool)rbCaseChange.IsChecked)
					{
						if ((bool)rbMakeUpper.IsChecked)
						{
							o.RenamedAs = newName.ToUpper().Trim();
						}
						else if ((bool)rbMakeLower.IsChecked)
						{
							o.RenamedAs = newName.ToLower().Trim();
						}
						else if ((bool)rbMakeMixed.IsChecked)
						{
							o.RenamedAs = textInfo.ToTitleCase(newName).Trim();
						}
						else if ((bool)rbMakeCapitalize.IsChecked)
						{
							// Lowercases everything and then uppercases only the first character,
							// so "hELLO wORLD" becomes "Hello world".
							string capitalized = newName.ToLower().Trim();
							capitalized = capitalized.TrimStart();
							if (capitalized.Length > 0) capitalized = char.ToUpper(capitalized[0]) + capitalized.Substring(1);
							o.RenamedAs = capitalized.Trim();
						}
					}
					else if ((bool)rbRegex.IsChecked)
					{
						// An invalid pattern throws here; the catch below logs it and the row
						// stays unaffected.
						o.RenamedAs = Regex.Replace(newName, txtRegexFrom.Text, txtRegexWith.Text,
							(bool)cbRegexIgnoreCase.IsChecked ? RegexOptions.IgnoreCase : RegexOptions.None).Trim();
					}

					// A row counts as affected whenever the text differs, including when trimming
					// is the only change.
					o.IsAffected = newName != o.RenamedAs;
					if (o.IsAffected) _affectedList.Add(o);
				}
				catch (Exception ex)
				{
					// A failure leaves the row unaffected and moves on to the next one.
					App.logWriter.WriteLog("Renaming [{0}], Failed".FormatWith(newName, ex.Message));
				}
			}
		}

		private async void btnRename_Click(object sender, RoutedEventArgs e)
		{
			if (isTested == false)
			{
				await this.ShowMessageAsync(App.GetResource("DIALOG_RENAMER_TITLE"), App.Trans("Test the rename method first!"));
				return;
			}

			var result = await this.ShowMessageAsync(App.GetResource("DIALOG_RENAMER_TITLE"), App.GetResource("DIALOG_RENAMER_ASKBEFORERENAME"), MessageDialogStyle.AffirmativeAndNegative);
			if (result == MessageDialogResult.Affirmative)
			{
				// Running Test again ensures the affected list and RenamedAs values reflect the
				// controls at confirmation time.
				Test();

				DialogWait waitProcess = new DialogWait(App.GetResource("DIALOG_RENAMER_TITLE"), App.GetResource("DIALOG_RENAMER_RENAMING"));
				ProcessRenamer process = new ProcessRenamer();
				// The full list is passed, while totalMedias is set to the affected count only;
				// ShowDialog blocks until the wait dialog closes.
				process.renameList = this._renameList;
				process.totalMedias = this._affectedList.Count;
				process.renameArtist = this.renameArtist;
				waitProcess.process = process;
				
				waitProcess.Owner = this;
				waitProcess.ShowDialog();
				this._affectedList.Clear();
				this.DialogResult = true;
			}			
		}
		#endregion

		/// <summary>
		/// This handler and the two below clear the test flag, so any edit forces a new preview
		/// before renaming.
		/// </summary>
		private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
		{
			this.isTested = false;
		}

		private void RadioButton_ValueChanged(object sender, System.Windows.RoutedEventArgs e)
		{
			this.isTested = false;
		}

		private void Combobox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			this.isTested = false;
		}

		private void cbRenameSong_Checked(object sender, RoutedEventArgs e)
		{
			isTested = false;
			renameArtist = false;
		}

		private void cbRenameArtist_Checked(object sender, RoutedEventArgs e)
		{
			isTested = false;
			renameArtist = true;
		}
	}
}
