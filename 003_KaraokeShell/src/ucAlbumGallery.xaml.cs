using System;
using System.Windows.Controls;

namespace KaraokeShell
{
    /// <summary>
    /// Interaction logic for ucAlbumGallery.xaml
    /// </summary>
    public partial class ucAlbumGallery : UserControl
    {
        public ucAlbumGallery()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows the folder images of every included library. Folders without an image of their
        /// own, which resolve to the default folder image, are left out, so an empty library adds
        /// nothing.
        /// </summary>
        public void LoadGallery()
        {
            wpGallery.Children.Clear();
            foreach (LibraryVM library in App.libraries)
            {
                // A library whose database file is missing has no mediaLibrary.
                if (!library.IsIncluded || library.mediaLibrary == null) continue;
                try
                {
                    if (library.mediaLibrary.LoadAllEntities())
                    {
                        while (library.mediaLibrary.sqReader.Read())
                        {
                            if (library.mediaLibrary.GetInt("EntityType") != MediaLibrary.ENTITY_TYPE_FOLDER) continue;

                            string imagePath = library.GetLibraryImagePath(MediaLibrary.ENTITY_TYPE_FOLDER, library.mediaLibrary.GetString("Logo"));
                            if (imagePath == App.config.defaultFolderImage) continue;

                            wpGallery.Children.Add(new Image() { Source = Graphics.LoadBitmap(imagePath), Width = 150, Height = 150, Margin = new System.Windows.Thickness(5) });
                        }
                    }
                }
                catch (Exception ex)
                {
                    App.logWriter.LogException("Load album gallery failed, Library : {0}".FormatWith(library.Name), ex);
                }
            }
        }
    }
}
