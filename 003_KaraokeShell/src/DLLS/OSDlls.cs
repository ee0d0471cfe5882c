/*
 * Copies the native libraries that match the process bitness from a subfolder of the executable
 * folder into the executable folder itself, overwriting files with the same name; any failure is
 * logged and ends the copy.
 */
using System;
using System.IO;

namespace KaraokeShell.DLLS
{
    public static class OSDlls
    {
        public static void ApplyOSDlls()
        {
            string sourceDir = string.Empty;
            // IntPtr.Size is 8 in a 64-bit process and 4 in a 32-bit one.
            if (IntPtr.Size > 4)
            {
                App.logWriter.WriteLog("Loading I64 libraries");
                sourceDir = Path.Combine(App.config.exePath, @"DllS\i64");
            }
            else
            {
                App.logWriter.WriteLog("Loading x86 libraries");
                sourceDir = Path.Combine(App.config.exePath, @"DllS\x86");
            }

            try
            {
                string[] fileList = Directory.GetFiles(sourceDir);
                foreach (string srcFile in fileList)
                {
                    string destFile = Path.Combine(App.config.exePath, Path.GetFileName(srcFile));
                    File.Copy(srcFile, destFile, true);
                }
            }
            catch (Exception ex)
            {
                App.logWriter.WriteLog("DLL file copy error : {0}".FormatWith(ex.Message));
            }
        }
    }
}
