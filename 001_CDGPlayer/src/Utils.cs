/*
 * Static helpers: conversions that fall back to a default on failure, a bitmap loader that skips
 * caches, and a check on whether a named global mutex already exists.
 */
using System;
using System.IO;
using System.Windows.Media.Imaging;
using System.Threading;

namespace CDGPlayer
{
	class Utils
    {
        /// <summary>
        /// Any conversion exception returns defVal; a null string converts to 0 rather than defVal.
        /// </summary>
        public static int ToInt(string intVal, int defVal = 0)
        {
            int val = 0;
            try
            {
                val = Convert.ToInt32(intVal);
            }
            catch(Exception)
            {
                val = defVal;
            }

            return val;
        }

        public static double ToDouble(string doubleVal, double defVal = 0)
        {
            double val = 0;
            try
            {
                val = Convert.ToDouble(doubleVal);
            }
            catch(Exception)
            {
                val = defVal;
            }

            return val;
        }

        /// <summary>
        /// A missing file yields an uninitialised BitmapImage. OnLoad overrides the None set just
        /// before and reads the whole image during EndInit, and the cache options make a rewritten
        /// file load afresh.
        /// </summary>
        public static BitmapImage LoadBitmap(string filePath)
        {
            BitmapImage bitMap = new BitmapImage();
            if (File.Exists(filePath))
            {
                bitMap.BeginInit();
                bitMap.CacheOption = BitmapCacheOption.None;
                bitMap.UriCachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.BypassCache);
                bitMap.CacheOption = BitmapCacheOption.OnLoad;
                bitMap.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                bitMap.UriSource = new Uri(filePath);
                bitMap.EndInit();
            }
            return bitMap;
        }

        /// <summary>
        /// Returns true only when the named mutex already existed, so another process created it;
        /// if this call created it, a notice is printed and false returned, and the handle is
        /// closed either way.
        /// </summary>
        public static bool CalledFromKS()
        {
            bool createdNew = true;
            Mutex mtx = new Mutex(true, "Global\\{5974BF48-910B-4BFF-A84A-4603A301A09C}", out createdNew);
            if (createdNew)
            {
                Console.WriteLine("To be called from KaraokeShell only!");
            }
            mtx.Close();

            return !createdNew;
        }
    }
}
