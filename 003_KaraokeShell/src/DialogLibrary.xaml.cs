/*
 * Adds or edits a library in a dialog: a key below 1 adds one, any other key edits an existing
 * one. The constructor copies the stored library into a separate working LibraryVM bound to the
 * form, so edits touch only the copy until OK. OK validates the name and path, saves a changed
 * image and creates the library when it is new. It writes the working copy back to the stored
 * library only if it is marked modified. The path button offers a folder picker for new libraries
 * and a .db file picker for existing ones.
 */
using System;
using System.Windows;
using MahApps.Metro;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using System.IO;
using System.Windows.Forms;


namespace KaraokeShell
{
    /// <summary>
    /// Interaction logic for DialogLibrary.xaml
    /// </summary>
    public partial class DialogLibrary : MetroWindow
    {
        private LibraryVM targetLibrary;
        private bool isNewLibrary;

        public string libraryPath = "";
        public LibraryVM library = new LibraryVM();

        private string errorMsg = string.Empty;

        //*********************************************************************
        // Constructor
        //*********************************************************************
        public DialogLibrary(int libraryKey)
        {
            // Keys of 0 and below mean a new library, so there is nothing to copy into the working
            // object.
            isNewLibrary = libraryKey < 1;
            if (!isNewLibrary)
            {
                targetLibrary = App.libraries.GetLibrary(libraryKey);
                targetLibrary.CopyTo(library);
            }

            InitializeComponent();
            this.DataContext = this.library;

            if (isNewLibrary)
            {
                this.Title = App.GetResource("COMMON_DIALOG_MODE_ADD") + " - " + App.GetResource("DIALOG_LIBRARY_TITLE");
            }
            else
            {
                this.Title = App.GetResource("COMMON_DIALOG_MODE_EDIT") + " - " + App.GetResource("DIALOG_LIBRARY_TITLE");
                targetLibrary = App.libraries.GetLibrary(libraryKey);
            }

            cntImage.SetImage(library.ImagePath);
        }

        private bool CheckValidity()
        {
            // Checks run in order and stop at the first failure, leaving its message in errorMsg
            // for buttonOk_Click to show.
            errorMsg = string.Empty;
            if (string.IsNullOrWhiteSpace(this.txtName.Text))
            {
                errorMsg = string.Format(App.GetResource("MESSAGE_MISSING_ENTRY"), App.GetResource("DIALOG_LIBRARY_NAME"));
                return false;
            }
            if (string.IsNullOrWhiteSpace(this.txtLibraryPath.Text))
            {
                errorMsg = string.Format(App.GetResource("MESSAGE_MISSING_ENTRY"), App.GetResource("DIALOG_LIBRARY_PATH"));
                return false;
            }

            // A new library must not reuse an existing file, while an edited one must still point
            // at a file that exists.
            if (isNewLibrary)
            {
                if (File.Exists(this.txtLibraryPath.Text))
                {
                    errorMsg = App.Trans("There is already library file exists, add existing or select different path!");
                    return false;
                }
            }
            else
            {
                if (!File.Exists(this.txtLibraryPath.Text))
                {
                    errorMsg = string.Format(App.GetResource("MESSAGE_MISSING_FILE"), this.txtLibraryPath.Text);
                    return false;
                }
            }
            return true;
        }

        private async void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            if (!CheckValidity())
            {
                await this.ShowMessageAsync(App.GetResource("COMMON_ERROR"), errorMsg);
                return;
            }

            if (cntImage.imageChanged)
            {
                library.isModified = true;
                // Marking the library modified makes the save step below run even when no other
                // field changed.
                library.Image = cntImage.CopyToLibrary("library", library, 0, true);
                library.Image = Path.GetFileName(library.Image); // Store in library as file name only
            }

            if (isNewLibrary)
            {
                // Create new library; LibraryVM.Create opens its database only once the licence's
                // library count allows it, so a refused library gets no database and no row
                if (!App.libraries.Create(library))
                {
                    // A refused library leaves the dialog open with no result set.
                    return;
                }
            }

            // Update library
            if (library.isModified)
            {
                // A new library is already the stored object, so it updates itself; an edited one
                // first copies the working fields onto the stored library and then updates that.
                if (isNewLibrary)
                {
                    library.Update();
                }
                else
                {
                    library.CopyTo(targetLibrary);
                    targetLibrary.Update();
                }
            }

            this.DialogResult = true;
            this.Close();
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void btnLibraryPath_Click(object sender, RoutedEventArgs e)
        {
            string selectedPath = library.FullPath;
            // For a new library only a folder is chosen and the file name library.db is appended,
            // so choosing a folder Songs yields Songs\library.db.
            if (isNewLibrary)
            {
                FolderBrowserDialog pathDialog = new FolderBrowserDialog();
                pathDialog.SelectedPath = library.PathOnly;
                if (pathDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                {
                    return;
                }
                selectedPath = Path.Combine(pathDialog.SelectedPath, "library.db");
            }
            else
            {
                OpenFileDialog pathDialog = new OpenFileDialog();
                pathDialog.Title = App.Trans("Select library file");
                pathDialog.Multiselect = false;
                pathDialog.CheckFileExists = true;
                pathDialog.Filter = string.Format("Library File (*.db)|*.db", App.config.fileTypes);
                System.Windows.Forms.DialogResult result = pathDialog.ShowDialog();
                if (result != System.Windows.Forms.DialogResult.OK)
                {
                    return;
                }
                selectedPath = pathDialog.FileName;
            }

            // Cancelling either picker returns before this point, leaving the path unchanged.
            library.FullPath = selectedPath;
        }
    }

}
