/*
 * Moves or copies library entities to a target folder. Either InitDialog overload fills
 * movingEntities and moveToFolderKey: one takes a single folder node, the other takes a set of
 * list selections. The Move and Copy buttons then call MoveEntity or CopyEntity once per stored
 * key.
 */
using System.Windows;
using System.Windows.Controls;
using MahApps.Metro.Controls;


namespace KaraokeShell
{
    /// <summary>
    /// Interaction logic for DialogMoveFolder.xaml
    /// </summary>
    public partial class DialogMoveFolder : MetroWindow
    {
        /// <summary>
        /// Set only by the array overload of InitDialog.
        /// </summary>
        public long moveFromFolderKey = 0;
        public long moveToFolderKey = 0;

        /// <summary>
        /// Stays null until an InitDialog overload fills it.
        /// </summary>
        private long[] movingEntities;
        MediaEntityVM listViewEntity;

        public DialogMoveFolder()
        {
            InitializeComponent();
        }

        public void InitDialog(long moveNode, long moveToNode)
        {
            // If the node cannot be loaded, nothing is set.
            if (!App.mediaLibrary.GetEntity(moveNode, false))
                return;

            // Reads the Name column from the row that GetEntity just loaded, so it must follow
            // that call.
            tbFolderName.Text = App.mediaLibrary.GetString("Name");

            tbFromFolder.Text = App.mediaLibrary.GetLibraryPath(moveNode, false);
            tbToFolder.Text = App.mediaLibrary.GetLibraryPath(moveToNode, true);

            movingEntities = new long[1];
            movingEntities[0] = moveNode;

            // moveFromFolderKey is not set by this overload.
            moveToFolderKey = moveToNode;
        }

        public void InitDialog(MediaEntityVM[] selectedEntities, long moveToNode)
        {
            tbFolderName.Text = "";

            this.Title = this.Title + string.Format(" - {0} entities", selectedEntities.GetLength(0));

            // An empty array leaves movingEntities unset and moveToFolderKey at 0.
            if (selectedEntities.GetLength(0) > 0)
            {
                movingEntities = new long[selectedEntities.GetLength(0)];

                for (int i = 0; i < selectedEntities.GetLength(0); i++)
                {
                    listViewEntity = selectedEntities[i];
                    movingEntities[i] = listViewEntity.entityKey;

                    // Joins names with commas. Selecting "A" then "B" gives "A, B", and the title
                    // gains " - 2 entities".
                    if (tbFolderName.Text != "")
                        tbFolderName.Text += ", ";

                    tbFolderName.Text += listViewEntity.mediaName;
                }

                // The shown source folder is the parent of the last selected entity.
                moveFromFolderKey = listViewEntity.parentKey;
                moveToFolderKey = moveToNode;

                tbFromFolder.Text = App.mediaLibrary.GetLibraryPath(moveFromFolderKey, true);
                tbToFolder.Text = App.mediaLibrary.GetLibraryPath(moveToFolderKey, true);
            }
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            Close();
        }

        private void buttonMove_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The finally block closes the dialog with true even if a move throws. The
                // exception still propagates after that.
                for (int i = 0; i < movingEntities.GetLength(0); i++)
                {
                    App.mediaLibrary.MoveEntity(movingEntities[i], moveToFolderKey);
                }
            }
            finally
            {
                this.DialogResult = true;
                Close();
            }
        }

        private void buttonCopy_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Copies behave like moves: every key is copied in order, and the dialog closes
                // with true whatever happens.
                for (int i = 0; i < movingEntities.GetLength(0); i++)
                {
                    App.mediaLibrary.CopyEntity(movingEntities[i], moveToFolderKey);
                }
            }
            finally
            {
                this.DialogResult = true;
                Close();
            }
        }
    }

}
