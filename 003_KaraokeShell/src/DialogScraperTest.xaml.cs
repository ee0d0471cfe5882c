/*
 * Lets the user run one chosen scraper in test mode against an artist and album, then inspect what
 * came back. The constructor stores the scraper and output paths, and InitScrapers then loads the
 * scrapers into the combo box. The scrape button reads the selection and the output folder, runs
 * the scraper, and shows the raw XML. It then turns the scraper's parsed fields into a grid of
 * labels and values, and shows any downloaded image. The browse button only changes the output
 * folder text, which the next scrape reads.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Controls;

namespace KaraokeShell
{
    /// <summary>
    /// Interaction logic for DialogScraperTest.xaml
    /// </summary>
    public partial class DialogScraperTest
    {
        /// <summary>
        /// Both defaults are replaced by the constructor arguments before InitScrapers reads
        /// resultPath.
        /// </summary>
        public string scraperPath = @"C:\temp\";
        public string resultPath  = @"C:\temp\";
        /// <summary>
        /// One Scrapers instance serves the whole dialog. Loading, the combo box, every run, and
        /// the results shown afterwards all read its state.
        /// </summary>
        public Scrapers scraper   = new Scrapers();

        public DialogScraperTest(string sScraperPath, string sOutputPath)
        {
            // Must run before InitScrapers, which writes to txtOutput and fills cbScrapers.
            InitializeComponent();
            scraperPath = sScraperPath;
            resultPath  = sOutputPath;

            InitScrapers();
        }

        public void InitScrapers()
        {
            txtOutput.Text = resultPath;
            // Test mode is set before any scraper is loaded or run from this dialog.
            scraper.isTestMode = true;
            scraper.LoadScrapers();
            scraper.FillSelector(cbScrapers);
        }

        // cancel pressed
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        // save pressed
        private void btnScrap_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string sScraperKey = cbScrapers.Text;
                // The folder is read from the text box on every run, so typed edits and browse
                // choices apply to the next run and are kept in resultPath.
                this.resultPath    = txtOutput.Text;

                // Runs before the selection check, so the folder is created even when no scraper
                // is chosen. CreateDirectory does nothing if the folder already exists.
                Directory.CreateDirectory(resultPath);

                if (string.IsNullOrWhiteSpace(sScraperKey))
                {
                    App.WriteLog("Select scraper!");
                    return;
                }

                scraper.outputPath = resultPath;
                // Artist and album come straight from the text boxes. On false, the scraper's
                // lastErrorMessage is shown in place of the XML.
                if(scraper.ExecScraper(sScraperKey, txtArtist.Text, txtAlbum.Text, ""))
                {
                    txtResult.Text = scraper.resultXML;
                    ListXMLNodes();

                    if (scraper.isImageDownloaded)
                    {
                        BitmapImage output = new BitmapImage();
                        output.BeginInit();
                        // OnLoad reads the whole file during EndInit, so the bitmap does not keep
                        // the image file open afterwards.
                        output.CacheOption = BitmapCacheOption.OnLoad;
                        output.UriSource = new Uri(scraper.imagePath);
                        output.EndInit();
                        imgDownloadedImage.Source = output;

                        // Nothing in this dialog turns the tab off again, so it stays enabled
                        // after a later run that downloads no image.
                        tabImage.IsEnabled = true;
                    }
                }
                else
                {
                    txtResult.Text = scraper.lastErrorMessage;
                }
            }
            catch(Exception ex)
            {
                // Any exception in the run lands here, including one from CreateDirectory or the
                // image load.
                txtResult.Text = String.Format("Load scraper error : {0}", ex.Message);
            }
        }

        /// <summary>
        /// Rebuilds the parsed-data view from scratch: two star columns in a 30:70 ratio, and one
        /// row per entry of scraper.scraperFields in the dictionary's enumeration order.
        /// </summary>
        private void ListXMLNodes()
        {
            fieldsPanel.Content = null;
            int fieldIndex = 0;
            Grid screenGrid = new Grid();
            screenGrid.ShowGridLines = false;
            screenGrid.VerticalAlignment = VerticalAlignment.Top;

            //columns
            ColumnDefinition colDef;
            colDef = new ColumnDefinition();
            colDef.Width = new GridLength(30, GridUnitType.Star);
            screenGrid.ColumnDefinitions.Add(colDef);
            colDef = new ColumnDefinition();
            colDef.Width = new GridLength(70, GridUnitType.Star);
            screenGrid.ColumnDefinitions.Add(colDef);

            foreach (string fieldName in scraper.scraperFields.Keys)
            {
                string fieldValue = scraper.scraperFields[fieldName];

                // A value counts as browsable if it holds a newline, "<br>" or "<a". For example,
                // "Line1\nLine2" gets a 200 px row with a WebBrowser, while "Abba" gets a 25 px
                // row with a TextBox.
                bool browsableField = fieldValue.IndexOf('\n') >= 0 || fieldValue.IndexOf("<br>") >= 0 || fieldValue.IndexOf("<a") >= 0;

                RowDefinition rowDef = new RowDefinition();
                rowDef.Height = new GridLength(browsableField ? 200 : 25, GridUnitType.Pixel);
                screenGrid.RowDefinitions.Add(rowDef);

                Label lblField = new System.Windows.Controls.Label();
                lblField.Content = fieldName;
                lblField.Margin = new Thickness(5, 1, 15, 1);
                lblField.HorizontalContentAlignment = HorizontalAlignment.Right;
                Grid.SetColumn(lblField, 0);
                Grid.SetRow(lblField, fieldIndex);
                screenGrid.Children.Add(lblField);

                if (browsableField)
                {
                    WebBrowser webBrowser = new WebBrowser();
                    webBrowser.Margin = new Thickness(5, 1, 5, 1);
                    // The value is placed as-is inside the body so its markup renders. The
                    // X-UA-Compatible meta asks the IE-based WebBrowser control for its newest
                    // document mode.
                    string htmlTemplate = @"<!DOCTYPE html>
                                                <html>
                                                <head>
                                                    <meta http-equiv=""Content-Type"" content=""text/html; charset=utf-8"" />
                                                    <meta http-equiv=""X-UA-Compatible"" content=""IE=edge,chrome=1"" />
                                                </head>
                                                <body>
                                                    {0}
                                                </body>
                                                </html>";

                    webBrowser.NavigateToString(string.Format(htmlTemplate, fieldValue));

                    Grid.SetColumn(webBrowser, 1);
                    Grid.SetRow(webBrowser, fieldIndex);
                    screenGrid.Children.Add(webBrowser);

                } else {
                    TextBox txtFieldValue = new TextBox();
                    txtFieldValue.Text = fieldValue;
                    txtFieldValue.Margin = new Thickness(5, 1, 5, 1);
                    Grid.SetColumn(txtFieldValue, 1);
                    Grid.SetRow(txtFieldValue, fieldIndex);
                    screenGrid.Children.Add(txtFieldValue);
                }

                fieldIndex++;
            }

            fieldsPanel.Content = screenGrid;
            // The tab is enabled only when at least one field produced a row.
            tabParsedData.IsEnabled = fieldIndex > 0;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Uses the WinForms folder picker, starting from the current text. Only an OK result
            // changes txtOutput.
            System.Windows.Forms.FolderBrowserDialog folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
            folderBrowserDialog.SelectedPath = txtOutput.Text;
            folderBrowserDialog.ShowNewFolderButton = true;
            System.Windows.Forms.DialogResult result = folderBrowserDialog.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                txtOutput.Text = folderBrowserDialog.SelectedPath;
            }
        }
    }
}
