/*
 * A borderless, topmost wait window that spans the primary screen width and runs a BaseProcess on
 * a separate thread. The owner sets process before calling ShowDialog. When the window becomes
 * visible, it starts a thread that gives the process this window as waitWindow and calls Run.
 * Cancel or any closing sets isCancelled, a flag the process can read through waitWindow.
 */
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
using System.Threading;
using MahApps.Metro.Controls;
using MahApps.Metro.Behaviours;
using MahApps.Metro;

namespace KaraokeShell
{
    // Interaction logic for DialogWait.xaml
    public partial class DialogWait : MetroWindow
    {
        public static DialogWait waitDialog;

        public Thread WaitDialogThread;
        Cursor origCursor;
        public bool isCancelled = false;
        public BaseProcess process;
        /// <summary>
        /// Guards against a second start, because IsVisibleChanged fires on hide as well as on
        /// show.
        /// </summary>
        public bool isProcessRunning = false;

        public DialogWait(string dialogTitle, string statusTitle) {
            InitializeComponent();

            ShowInTaskbar = false;
            ShowActivated = true;
            Topmost = true;
            ResizeMode = System.Windows.ResizeMode.NoResize;
            WindowStyle = System.Windows.WindowStyle.None;
            WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;

            //MetroWindow properties
            ShowTitleBar = false;
            ShowCloseButton = false;
            WindowTransitionsEnabled = false;
            Background = ThemeManager.GetResourceFromAppStyle(this, "WhiteColorBrush") as Brush;

            //ignore this if system doesn't support windows aero.
            try {
                GlowBrush = TryFindResource("AccentColorBrush") as SolidColorBrush;
            }
            catch (Exception) {

            }

            // The width of the window according to the size of the primary screen
            Width = SystemParameters.PrimaryScreenWidth;
            // A 1080-pixel-high screen gives a MinHeight of 270, and the height then grows with
            // the content.
            MinHeight = SystemParameters.PrimaryScreenHeight / 4;
            SizeToContent = SizeToContent.Height;

            //glow dropshadow effect
            var dropshadow = new GlowWindowBehavior();
            dropshadow.Attach(this);

            isCancelled = false;
            this.Title = dialogTitle;
            lblTitle.Content = dialogTitle;
            lblMessage.Content = statusTitle;
            // Labels start at one third of the width and Cancel at two thirds; a width of 1920
            // gives left margins of 640 and 1280.
            lblTitle.Margin = new Thickness(Width / 3, 0, 0, 0);
            lblMessage.Margin = lblTitle.Margin;
            btnCancel.Margin = new Thickness(2 * (Width / 3), 0, 0, 0);

            origCursor = Cursor;
            Cursor = Cursors.Wait;
        }

        /// <summary>
        /// Sets the label directly, so a caller on the worker thread has to go through the window's
        /// Dispatcher.
        /// </summary>
        public void DisplayMessage(string statusMessage)
        {
            lblMessage.Content = statusMessage;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            isCancelled = true;
            Close();
        }

        private void Window_Closing_1(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Closing by any means, not only Cancel, counts as a cancel.
            isCancelled = true;
        }

        private void Window_Loaded_1(object sender, RoutedEventArgs e)
        {
        }

        private void Window_IsVisibleChanged_1(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Without a process the window only shows its messages.
            if (process == null) {
                return;
            }

            // Continue only if it is not running

            if (isProcessRunning) return;

            isProcessRunning = true;
            // A new Thread is a foreground thread by default, so it keeps the application alive
            // until Run returns.
            WaitDialogThread = new Thread(() => {
                process.waitWindow = this;
                process.Run();
            });
            WaitDialogThread.Start();
        }

        private void MetroWindow_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Marking mouse-down as handled stops it from going on to further handlers.
            e.Handled = true;
        }
    }
}
