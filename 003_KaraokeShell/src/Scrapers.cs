using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Controls;
using System.Xml;

namespace KaraokeShell
{
    /// <summary>
    /// The scraper tools, keyed by name. Each sits in its own folder under the scrapers path as
    /// &lt;Name&gt;\&lt;Name&gt;.exe, takes "artist" ["album"] (MusicBrainzFanArt ["song"]) and writes scraped.xml, and the image
    /// that file's &lt;image&gt; names, in its working folder (outputPath).
    /// </summary>
    public class Scrapers : Dictionary<string, Scraper>
    {
        public string scrapersPath = App.config.scrapersPath;
        public string outputPath = App.config.envPathTemp + @"Scraped\";
        public bool isTestMode = false;
        public bool isUpdateWiki = true;
        public bool isUpdateImage = true;
        public bool isUpdateWikiNewOnly = false;
        public bool isUpdateImageNewOnly = false;

        // Results of the last ExecScraper
        public string resultXML = "";
        public Dictionary<string, string> scraperFields = new Dictionary<string, string>();
        public bool isImageDownloaded = false;
        public string imagePath = "";
        public string lastErrorMessage = "";

        public void LoadScrapers()
        {
            Clear();
            if (!Directory.Exists(scrapersPath))
                return;

            foreach (string folder in Directory.GetDirectories(scrapersPath))
            {
                string name = Path.GetFileName(folder);
                string exePath = Path.Combine(folder, name + ".exe");
                if (File.Exists(exePath))
                {
                    Add(name, new Scraper { scraperName = name, scraperPath = exePath });
                }
            }
        }

        public void FillSelector(ComboBox selector)
        {
            selector.Items.Clear();
            foreach (string name in Keys)
            {
                selector.Items.Add(name);
            }
        }

        /// <summary>
        /// Runs the scraper in outputPath and waits for it. True when it ended with 0 and left a
        /// readable scraped.xml; otherwise lastErrorMessage says why, with what the tool printed.
        /// </summary>
        public bool ExecScraper(string scraperKey, string artist, string album, string extra)
        {
            resultXML = "";
            scraperFields.Clear();
            isImageDownloaded = false;
            imagePath = "";
            lastErrorMessage = "";

            Scraper scraper;
            if (!TryGetValue(scraperKey, out scraper))
            {
                lastErrorMessage = "Scraper [{0}] not found in {1}".FormatWith(scraperKey, scrapersPath);
                return false;
            }

            try
            {
                Directory.CreateDirectory(outputPath);
                string arguments = Quote(artist);
                if (!album.IsEmpty())
                    arguments += " " + Quote(album);
                if (!extra.IsEmpty())
                    arguments += " " + Quote(extra);

                string output = "";
                int exitCode = 0;
                using (Process process = new Process())
                {
                    process.StartInfo.FileName = scraper.scraperPath;
                    process.StartInfo.Arguments = arguments;
                    process.StartInfo.WorkingDirectory = outputPath;
                    process.StartInfo.UseShellExecute = false;
                    process.StartInfo.CreateNoWindow = true;
                    process.StartInfo.RedirectStandardOutput = true;
                    process.Start();
                    // Read to the end before waiting, so a tool that fills the pipe cannot block.
                    output = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                    exitCode = process.ExitCode;
                }

                string resultFile = Path.Combine(outputPath, "scraped.xml");
                if (exitCode != 0 || !File.Exists(resultFile))
                {
                    lastErrorMessage = "Scraper [{0}] {1} failed, exit code : {2}\r\n{3}".FormatWith(scraperKey, arguments, exitCode, output);
                    return false;
                }

                resultXML = File.ReadAllText(resultFile);
                XmlDocument resultDoc = new XmlDocument();
                resultDoc.LoadXml(resultXML);
                foreach (XmlNode field in resultDoc.DocumentElement.ChildNodes)
                {
                    if (field.NodeType == XmlNodeType.Element)
                        scraperFields[field.Name] = field.InnerText;
                }

                string imageName;
                if (scraperFields.TryGetValue("image", out imageName) && !imageName.IsEmpty())
                {
                    imagePath = Path.GetFullPath(Path.Combine(outputPath, imageName));
                    isImageDownloaded = File.Exists(imagePath);
                }
            }
            catch (Exception ex)
            {
                lastErrorMessage = "Scraper [{0}] execute error : {1}".FormatWith(scraperKey, ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Scrapes one library entity ("folder" or "entity") of App.mediaLibrary with param1 as
        /// artist and param2 as album. Outside test mode the result is written as the entity's
        /// Wiki row and its image becomes the entity's logo in the library's Images folder; in
        /// test mode it is only logged.
        /// </summary>
        public bool ScrapEntity(string scraperName, long entityKey, string libPath, string entityType, string param1, string param2 = "", string param3 = "")
        {
            // MusicBrainzFanArt takes "artist" ["song"] (its usage), so a folder's album is not
            // passed to it.
            if (scraperName == "MusicBrainzFanArt" && entityType == "folder")
                param2 = "";
            if (!ExecScraper(scraperName, param1, param2, param3))
            {
                App.logWriter.WriteLog("Scraping [{0}] failed : {1}".FormatWith(libPath, lastErrorMessage));
                return false;
            }
            // An answer with no artist (LastFM's for an unknown artist or album) is no result.
            if (Field("artist", "").IsEmpty())
            {
                App.logWriter.WriteLog("Scraping [{0}] found nothing :\r\n{1}".FormatWith(libPath, resultXML));
                return false;
            }

            if (isTestMode)
            {
                App.logWriter.WriteLog("Scraped [{0}] :\r\n{1}".FormatWith(libPath, resultXML));
                return true;
            }

            try
            {
                // An entity without a Wiki row is new; the "new ones only" flags act on those alone.
                bool isNew = !App.mediaLibrary.GetWiki(entityKey);
                if (isUpdateWiki || (isUpdateWikiNewOnly && isNew))
                {
                    // Read first, so lyrics and the fields this scraper does not give are kept.
                    WikiVM wiki = new WikiVM();
                    wiki.Read(entityKey);
                    wiki.Artist = Field("artist", wiki.Artist);
                    wiki.Album = Field("album", wiki.Album);
                    wiki.URL = Field("url", wiki.URL);
                    wiki.Tags = Field("tags", wiki.Tags);
                    wiki.Wiki = Field("wiki", wiki.Wiki);
                    wiki.Tracks = Field("tracks", wiki.Tracks);
                    wiki.Update();
                }

                if ((isUpdateImage || (isUpdateImageNewOnly && isNew)) && isImageDownloaded)
                {
                    // Named and sized as ucEntityImage.CopyToLibrary names and sizes a logo.
                    MediaEntityVM entity = new MediaEntityVM();
                    entity.entityKey = entityKey;
                    entity.entityImagePath = FileUtils.GetNextIndexedFile("{0}\\Images\\{1}_{2}.jpg".FormatWith(App.mediaLibrary.Library.PathOnly, entityType, entityKey), true);
                    if (Graphics.ResizeAndSave(imagePath, entity.entityImagePath, App.config.libraryImageWidth, ImageFormat.Jpeg))
                        entity.UpdateImage();
                }
            }
            catch (Exception ex)
            {
                App.logWriter.WriteLog("Scraped [{0}] not saved : {1}".FormatWith(libPath, ex.Message));
                return false;
            }
            return true;
        }

        private string Field(string name, string defaultValue)
        {
            string value;
            if (scraperFields.TryGetValue(name, out value))
                return value;
            return defaultValue;
        }

        private static string Quote(string value)
        {
            return "\"" + (value ?? "").Replace("\"", "\\\"") + "\"";
        }
    }
}
