/*
 * Shows one entity image and lets the user replace it by dropping HTML copied from a web page, by
 * double-clicking to pick a local file, or from code through the SetImage overloads. Each overload
 * ends in SetImage(BitmapImage), which updates the Image control and imageURI; a drop or a file
 * pick also sets imageChanged. CopyToLibrary writes the current image into the library's Images
 * folder: SaveImage encodes it as PNG, and Graphics.ResizeAndSave turns that into a resized JPEG.
 * A right-click opens the image in DialogEntityImageFullSize.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.IO;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;

namespace KaraokeShell
{
    /// <summary>
    /// Interaction logic for ucEntityImage.xaml
    /// </summary>
    public partial class ucEntityImage : UserControl
    {
        /// <summary>
        /// Set to true by a drop or a file pick and never reset in this class.
        /// </summary>
        public bool imageChanged = false;
        public string libraryPath = string.Empty;
        /// <summary>
        /// Null when there is no image or the image has no UriSource; the right-click full-size
        /// view requires a value here.
        /// </summary>
        public Uri imageURI;

        public ucEntityImage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Set a BitmapImage to the usercontrol
        /// </summary>
        /// <param name="image"></param>
        public void SetImage(BitmapImage image)
        {
            imgEntityImage.Source = image;
            if (image != null)
            {
                imageURI = image.UriSource;
                // The background turns transparent only for images that have a UriSource;
                // otherwise it is left as it is.
                if (image.UriSource != null)
                {
                    this.Background = System.Windows.Media.Brushes.Transparent;
                }
            }
            else
            {
                imageURI = null;
            }
        }

        /// <summary>
        /// Set the image on file
        /// </summary>
        /// <param name="imagePath"></param>
        public void SetImage(string imagePath)
        {
            SetImage(Graphics.LoadBitmap(imagePath));
        }

        /// <summary>
        /// Set the image on web url
        /// </summary>
        /// <param name="imageUri"></param>
        public void SetImage(Uri imageUri)
        {
            // A null URI is ignored, and the current image stays.
            if (imageUri != null)
            {
                BitmapImage image = new BitmapImage();
                image.BeginInit();
                image.UriSource = imageUri;
                image.EndInit();
                SetImage(image);
            }
        }

        /// <summary>
        /// Drop the image that copied from a webage
        /// </summary>
        /// <param name="data"></param>
        /// <param name="contentFormat"></param>
        public void DropImage(IDataObject data, string contentFormat = "text/html")
        {
            string[] formats = data.GetFormats();
            string html = string.Empty;

            try
            {

                // Only the requested data format is read; if the data lacks it, nothing changes.
                if (formats.Contains(contentFormat))
                {
                    object obj = data.GetData(contentFormat);
                    if (obj is string)
                    {
                        html = (string)obj;
                    }
                    else if (obj is System.IO.MemoryStream)
                    {
                        var ms = (MemoryStream)obj;
                        byte[] buf = new byte[ms.Length];
                        ms.Read(buf, 0, (int)ms.Length);
                        // A zero second byte is taken to mean UTF-16: '<' is stored as 3C 00 in
                        // little-endian Unicode but as the single byte 3C in ASCII. Data shorter
                        // than two bytes throws here, and the catch below logs it.
                        if (buf[1] == 0)
                            html = System.Text.Encoding.Unicode.GetString(buf);
                        else
                            html = System.Text.Encoding.ASCII.GetString(buf);
                    }

                    Match match = new Regex("<img[^>]+src=\"([^\"]*)\"").Match(html);
                    if (match.Success)
                    {
                        Uri url = new Uri(match.Groups[1].Value);
                        SetImage(url);
                        imageChanged = true;
                    }
                }
            }
            catch (Exception e)
            {
                App.WriteLog("Drop image failed : {0}".FormatWith(e.InnerException));
            }
        }

        /// <summary>
        /// Copy and resize a image to library folder and return the physical path
        /// </summary>
        /// <param name="imageType"></param>
        /// <param name="library"></param>
        /// <param name="entityKey"></param>
        /// <param name="resizeImage"></param>
        /// <returns></returns>
        public string CopyToLibrary(string imageType, LibraryVM library, long entityKey, bool resizeImage = true)
        {
            bool result = false;
            // For library path D:\Lib, type Cover and key 42, the stub is
            // D:\Lib\Images\Cover_42.jpg; GetNextIndexedFile returns the name actually used.
            string pathStub = "{0}\\Images\\{1}_{2}.jpg".FormatWith(library.PathOnly, imageType, entityKey);

            // get the next available index file
            this.libraryPath = FileUtils.GetNextIndexedFile(pathStub, true);
            // The PNG that is written first shares the JPEG's name and differs only in its
            // extension.
            string sourceFile = Path.ChangeExtension(libraryPath, "png");

            if (SaveImage(sourceFile))
            {
                // resize source to target
                if (resizeImage)
                {
                    // When resizing, the PNG is only a step on the way: after a successful resize
                    // to the configured width it is deleted and the JPEG path is returned. After a
                    // failed resize, the PNG path is returned.
                    result = Graphics.ResizeAndSave(sourceFile, libraryPath, App.config.libraryImageWidth, System.Drawing.Imaging.ImageFormat.Jpeg);
                    if (result)
                    {
                        // delete source file
                        FileUtils.FileDelete(sourceFile);
                        sourceFile = Path.ChangeExtension(libraryPath, "jpg");
                    }
                }
                else
                {
                    // Without resizing, the PNG itself is the stored file.
                    result = true;
                }
            }
            return sourceFile;
        }

        /// <summary>
        /// Save the image in the image control to a file in PNG format
        /// </summary>
        /// <param name="targetFile"></param>
        /// <returns></returns>
        public bool SaveImage(string targetFile)
        {
            bool result = false;

            try
            {
                // An empty target name is logged and returns false without writing anything.
                if (!targetFile.IsEmpty())
                {
                    BitmapEncoder encoder = new PngBitmapEncoder();
                    // The current Source must be a BitmapSource; a null or other source throws
                    // here, and the catch turns that into false.
                    encoder.Frames.Add(BitmapFrame.Create((BitmapSource)imgEntityImage.Source));

                    // FileMode.Create overwrites an existing file, and the data is PNG whatever
                    // the file's extension.
                    using (FileStream fileStream = new FileStream(targetFile, FileMode.Create))
                    {
                        encoder.Save(fileStream);
                    }
                    // return target file name
                    result = true;
                }
                else
                {
                    App.WriteLog("Image save file name empty");
                }
            }
            catch (Exception e)
            {
                App.WriteLog(string.Format("Image save file name empty: {0}", e.Message));
            }

            return result;
        }

        private void UserControl_Drop(object sender, DragEventArgs e)
        {
            // Drops use the default text/html format, so only HTML content with an img tag can
            // change the image.
            DropImage(e.Data);
        }

        private void imgEntityImage_MouseDown(object sender, MouseButtonEventArgs e)
        {

        }

        // MouseDown to allow user load local images
        private void UserControl_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // open a file dialog to select a local image file
            if (e.ChangedButton == MouseButton.Left && e.ClickCount > 1)
            {
                try
                {
                    System.Windows.Forms.OpenFileDialog fileDlg = new System.Windows.Forms.OpenFileDialog();
                    fileDlg.Multiselect = false;
                    fileDlg.DefaultExt = "jpg";
                    fileDlg.Filter = "Image Files(*.BMP;*.JPG;*.GIF;*.PNG)|*.BMP;*.JPG;*.GIF;*.PNG";
                    System.Windows.Forms.DialogResult result = fileDlg.ShowDialog();

                    // If the user cancels or picks a file that no longer exists, the image is left
                    // unchanged.
                    if (result == System.Windows.Forms.DialogResult.OK && File.Exists(fileDlg.FileName))
                    {
                        SetImage(fileDlg.FileName);
                        imageChanged = true;
                    }
                }
                catch (Exception ex)
                {
                    App.WriteLog("Image file load error : {0}".FormatWith(ex.Message));
                }
            }
            else if (e.ChangedButton == MouseButton.Right && imageURI != null)
            {
                // The full-size view is offered only when imageURI is set, and the dialog shares
                // this control's Source.
                var fullSizeDialog = new DialogEntityImageFullSize(this.imgEntityImage);
                fullSizeDialog.ShowDialog();
            }
        }
    }
}
