using System.Windows;
using System.Windows.Controls;
using MahApps.Metro.Controls;

namespace KaraokeShell
{
    /// <summary>
    /// Interaction logic for ucWiki.xaml
    /// </summary>
    public partial class ucWiki : UserControl
    {
        /// <summary>
        /// The owner sets all three and makes itself the DataContext, so the boxes edit the
        /// owner's mediaWiki and the owner saves it when it is modified.
        /// </summary>
        public MediaEntityVM mediaEntity;
        public WikiVM mediaWiki;
        public MetroWindow parentWindow;

        public ucWiki()
        {
            InitializeComponent();
        }

        private void btnScrap_Click(object sender, RoutedEventArgs e)
        {
            // The scraper writes the Wiki row itself; reading it back shows the new text in the
            // boxes through the bindings.
            if (new DialogScraper(mediaEntity.entityKey).ScrapWiki(parentWindow))
            {
                mediaWiki.Read(mediaEntity.entityKey);
            }
        }
    }
}
