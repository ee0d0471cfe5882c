/*
 * Full-screen main window of the shell. The constructor registers it as the application's main
 * window and passes it to App.LoadObjects. The Loaded handler then sets the header texts, applies
 * the configured colours, removes the border, maximizes the window, and adds an album gallery to
 * row 1 of the main grid. Pressing Escape shuts the application down.
 */
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Windows.Media;
using System.Security.AccessControl;
using System.Reflection;

namespace KaraokeShell
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();

            Application.Current.MainWindow = this;

            App.LoadObjects(this);
        }

        ucAlbumGallery gridGallery;

        private void Window_Loaded_1(object sender, RoutedEventArgs e)
        {
            txtProdName.Text = "Karaoke Shell";
            txtProdDesc.Text = "TELVEVEX Software. (c) 2013-2015 v" + Assembly.GetExecutingAssembly().GetName().Version.ToString();
            // txtConnectMessage is bound to Configuration.ConnectMessage; under it goes the address
            // phones open to reach the web remote.
            txtConnectDesc.Text = App.config.BuildURL("");

            // Colours are read from configuration as strings and parsed by ColorConverter, with
            // "White" as the default here. The other header texts reuse this brush, so all of them
            // share one foreground.
            txtConnectMessage.Foreground = new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString(App.config.GetConfig("Configuration/Desktop/Foreground", "White")));
            txtProdName.Foreground = txtConnectMessage.Foreground;
            txtProdDesc.Foreground = txtConnectMessage.Foreground;
            txtConnectDesc.Foreground = txtConnectMessage.Foreground;
            this.Background = new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString(App.config.GetConfig("Configuration/Desktop/Background", "Black")));

            // Removing the window chrome and then maximizing makes the window cover the whole
            // screen.
            WindowStyle = WindowStyle.None;
            this.WindowState = System.Windows.WindowState.Maximized;

            gridGallery = new ucAlbumGallery();
            Grid.SetRow(gridGallery, 1);
            gridGallery.VerticalAlignment = System.Windows.VerticalAlignment.Center;

            gridMain.Children.Add(gridGallery);
            // The gallery is placed in the grid before LoadGallery fills it.
            gridGallery.LoadGallery();
        }

        private void Window_KeyDown_2(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Escape)
                Application.Current.Shutdown();
        }


    }
}
