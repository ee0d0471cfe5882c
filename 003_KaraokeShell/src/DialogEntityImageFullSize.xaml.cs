/*
 * Shows an image in its own window, reusing the Source of the Image passed in, and closes when
 * Escape is pressed.
 */
using MahApps.Metro.Controls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace KaraokeShell
{
    /// <summary>
    /// Interaction logic for DialogEntityImageFullSize.xaml
    /// </summary>
    public  partial class DialogEntityImageFullSize : MetroWindow
    {
        public DialogEntityImageFullSize(Image sourceImage)
        {
            InitializeComponent();

            // Only the Source is shared, because one Image element cannot sit in two visual trees
            // at once.
            imgFullImage.Source = sourceImage.Source;
        }

        private void MetroWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.Close();
            }
        }

    }
}
