using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Media.Imaging;

namespace KaraokeShell
{
    /// <summary>
    /// Image file helpers; the name is this class, not System.Drawing.Graphics.
    /// </summary>
    public class Graphics
    {
        /// <summary>
        /// Scales the image to the given width, keeping its aspect ratio, and saves it in the given
        /// format. The source is read into memory first, so sourceFile may equal targetFile.
        /// </summary>
        public static bool ResizeAndSave(string sourceFile, string targetFile, int width, ImageFormat imageFormat)
        {
            bool result = false;
            try
            {
                using (MemoryStream sourceStream = new MemoryStream(File.ReadAllBytes(sourceFile)))
                using (Image source = Image.FromStream(sourceStream))
                {
                    int height = (int)Math.Round((double)source.Height * width / source.Width);
                    using (Bitmap target = new Bitmap(width, height))
                    {
                        using (System.Drawing.Graphics canvas = System.Drawing.Graphics.FromImage(target))
                        {
                            canvas.InterpolationMode = InterpolationMode.HighQualityBicubic;
                            canvas.DrawImage(source, 0, 0, width, height);
                        }
                        target.Save(targetFile, imageFormat);
                    }
                }
                result = true;
            }
            catch (Exception ex)
            {
                App.WriteLog("Image resize failed, Source : {0}, Target : {1}, Error : {2}".FormatWith(sourceFile, targetFile, ex.Message));
            }
            return result;
        }

        /// <summary>
        /// A missing file gives null, which ucEntityImage.SetImage takes as no image. The file is
        /// read whole and not kept open.
        /// </summary>
        public static BitmapImage LoadBitmap(string filePath)
        {
            if (!File.Exists(filePath))
                return null;

            BitmapImage bitMap = new BitmapImage();
            bitMap.BeginInit();
            bitMap.CacheOption = BitmapCacheOption.OnLoad;
            bitMap.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
            bitMap.UriSource = new Uri(filePath);
            bitMap.EndInit();
            return bitMap;
        }
    }
}
