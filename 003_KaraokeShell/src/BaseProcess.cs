/*
 * Runs long bulk operations that report to a wait dialog. A subclass overrides Run, sets
 * waitWindow and any extra fields, then polls IsCanceled, posts progress through StatusMessage and
 * calls Close when it finishes. StatusMessage and Close queue their work on the dialog's
 * dispatcher, so a worker thread can call them. Log lines gathered in logWriter are copied to the
 * application log by SaveProcessLog.
 */
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using System;
using System.Windows;
using System.Windows.Controls;

namespace KaraokeShell
{
    public class BaseProcess
    {
        public bool isCanceled = false;

        public string statusMessage = "";

        public LogWriter logWriter = new LogWriter(true);

        public DialogWait waitWindow = null;

        public virtual void Run()
        {

        }

        public MediaLibrary mediaLibrary = null;

        /// <summary>
        /// Writes nothing when the cached log is empty. Any exception is logged and not rethrown.
        /// </summary>
        public void SaveProcessLog()
        {
            try
            {
                if (logWriter.cachedLog.Length > 0)
                {
                    // save log files
                    App.logWriter.WriteFileOnly(Extensions.FormatWith("Bullk process log\r\n{0}",logWriter.cachedLog.ToString()));
                }
            }
            catch (Exception ex)
            {
                App.logWriter.WriteLog(Extensions.FormatWith("Pruge process log error, {0}", ex.Message));
            }

        }

        /// <summary>
        /// Copies the dialog's flag on every call. With no dialog attached it reports true, so a
        /// process started without waitWindow stops at its first check.
        /// </summary>
        public bool IsCanceled()
        {
            if (waitWindow != null)
            {
                isCanceled = waitWindow.isCancelled;
            }
            else
            {
                isCanceled = true; // cancel process
            }

            return isCanceled;
        }

        public void StatusMessage(string message)
        {
            if (waitWindow != null)
            {
                // BeginInvoke queues the call and returns at once. The inner null check runs later
                // on the dialog thread, because waitWindow may have been set to null in between.
                waitWindow.Dispatcher.BeginInvoke((Action)(() =>
                {
                    if (waitWindow != null)
                    {
                        waitWindow.DisplayMessage(message);
                    }
                }));
            }
        }

        public void Close()
        {
            if (waitWindow != null)
            {
                waitWindow.Dispatcher.BeginInvoke((Action)(() =>
                {
                    if (waitWindow != null)
                    {
                        waitWindow.Close();
                    }
                }));

            }
        }


    }
}
