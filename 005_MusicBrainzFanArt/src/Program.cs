/*
 * Looks up an artist on MusicBrainz, either by name alone or by a song title plus artist name. It
 * then gathers a short description, up to four tags and a thumbnail image, and writes them to
 * scraped.xml in the working directory. Main picks the search form from the argument count and
 * calls Scrape, which runs FindArtistID first because it fills arid and arName, which ArtistInfo
 * and DownloadImage then use. Results pass between these steps through the public fields. Each
 * later network step catches its own exceptions, so its failure still leaves an XML file, with
 * that field empty.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using System.Configuration;
using System.Text.RegularExpressions;

namespace MusicBrainzFanArt
{
    class Program
    {
        /// <summary>
        /// Read from the apikey app setting; the constructor falls back to a fixed default string
        /// when the setting is missing or blank.
        /// </summary>
        public string apiKey = string.Empty;
        public string arName = string.Empty;
        /// <summary>
        /// FindArtistID sets this, and ArtistInfo and DownloadImage build their request URLs from
        /// it, so it must be filled first.
        /// </summary>
        public string arid = string.Empty;
        public string wiki = string.Empty;
        /// <summary>
        /// ArtistInfo appends to this and never resets it, so calling ArtistInfo twice on one
        /// instance adds more tags.
        /// </summary>
        public string wikitag = string.Empty;
        /// <summary>
        /// Local file name of the downloaded thumbnail, or empty when the download failed.
        /// </summary>
        public string wikiImage = string.Empty;
        
        public Program()
        {
            apiKey = ConfigurationManager.AppSettings["apikey"];
            if (string.IsNullOrWhiteSpace(apiKey))
                // Fanart.tv API key
                apiKey = "YOUR_FANART_TV_API_KEY";
        }

        static int Main(string[] args)
        {
            // Stays 1 when the usage text is shown; Scrape returns 0 only after writing the XML.
            int result = 1;
            Program app = new Program();
            // cleanup result file
            if (File.Exists("scraped.xml"))
                File.Delete("scraped.xml");

            // One argument searches by artist name; two search by song and artist, with the artist
            // given first.
            switch (args.Length)
                {
                case 1 :
                    result = app.Scrape(args[0]);
                    break;
                case 2 :
                    result = app.Scrape(args[0], args[1]);
                    break;
                default :
                    Console.WriteLine(@"MusicBrainz and Fanart.TV scraper, TELVEVEX Software. 2014 (c)");
                    Console.WriteLine(@"Usage : ");
                    Console.WriteLine(@"MusicBrainzFanArt.exe <artist name> <song name>");
                    Console.WriteLine(@"Sample: ");
                    Console.WriteLine(@"MusicBrainzFanArt.exe ""U2""");
                    Console.WriteLine(@"MusicBrainzFanArt.exe ""Depeche Mode"" ""Strangelove""");
                    break;
            }
            return result;
        }

        public int Scrape(string name, string song = "")
        {
            // When no artist id is found nothing is written, and since Main already deleted the
            // old file, no scraped.xml is left.
            if (FindArtistID(name, song))
            {
                ArtistInfo();
                DownloadImage();

                XDocument xdoc = new XDocument();
                // The url element is a search link for people, not the API query; image holds only
                // the local file name.
                xdoc.Add(new XElement("scraper",
                    new XAttribute("source", "MusicBrainz"),
                    new XAttribute("type", "Artist"),
                    new XElement("artist", arName),
                    new XElement("url", string.Format("https://musicbrainz.org/search?query={0}&type=artist", Uri.EscapeDataString(arName))),
                    new XElement("image", wikiImage),
                    new XElement("wiki", new XCData(wiki)),
                    new XElement("tags", wikitag)
                    ));
                xdoc.Save("scraped.xml");

                return 0;
            }

            return 1;
        }

        public bool FindArtistID(string name, string song = "")
        {
            var isValue = false;
            try
            {
                var client = new WebClient();
                // http://musicbrainz.org/ws/2/artist/?query="Depeche Mode"
                // http://musicbrainz.org/ws/2/recording?query=%22Speak+The+Truth%22%20AND%20artist:%22Depeche%20Mode%22
                var url = string.Empty;
                // With a song, the recording search is used so that the song narrows which artist
                // matches; each value is escaped separately inside its quotes.
                if (string.IsNullOrWhiteSpace(song))
                    url = string.Format("http://musicbrainz.org/ws/2/artist/?query=\"{0}\"", Uri.EscapeDataString(name ?? string.Empty));
                else
                    url = string.Format("http://musicbrainz.org/ws/2/recording?query=\"{0}\" AND artist:\"{1}\"", Uri.EscapeDataString(song), Uri.EscapeDataString(name ?? string.Empty));
                
                var downloadString = client.DownloadString(url);
  
                var doc = XDocument.Parse(downloadString);
                // Matching on the local name skips over the XML namespace; the first artist
                // element in document order wins, which in recording results is the artist
                // credited on the first recording.
                var artistNodes = doc.Descendants().Where(e => e.Name.LocalName == "artist");
                if (artistNodes != null && artistNodes.Count() > 0)
                {
                    // A missing id attribute throws, and the catch turns that into false.
                    arid = artistNodes.First().Attribute("id").Value;
                    arName = GetElementValue(artistNodes.First(), "name");
                    isValue = !string.IsNullOrWhiteSpace(arid);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Downloading artist id failed : {0}", ex.Message);
                isValue = false;
            }

            return isValue;
        }

        public void ArtistInfo()
        {
            try
            {
                var client = new WebClient();
                var downloadString =
                    client.DownloadString(string.Format("http://musicbrainz.org/ws/2/artist/?query=arid:{0}", arid));
                
                var doc = XDocument.Parse(downloadString);
                // Takes the first disambiguation element at any depth in the search result, or
                // empty if there is none.
                wiki = GetElementValue(doc.Root, "disambiguation");

                // select tags count
                var tags = doc.Descendants().Where(e => e.Name.LocalName == "tag");
                if (tags != null && tags.Count() > 0)
                {
                    var count = 0;
                    foreach (var tag in tags)
                    {
                        count ++;
                        if (!string.IsNullOrWhiteSpace(wikitag))
                            wikitag += ", ";
                        wikitag += tag.Value;

                        // count rises before this check, so tags A, B, C, D, E yield "A, B, C, D".
                        if (count > 3)
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Downloading artist info failed : {0}", ex.Message);
            }
        }

        /// <summary>
        /// A null element or no match gives an empty string, so callers never get null.
        /// </summary>
        public string GetElementValue(XElement xElement, string nodeName)
        {
            if (xElement != null)
            {
                var nodes = xElement.Descendants().Where(e => e.Name.LocalName == nodeName);
                if (nodes != null && nodes.Count() > 0)
                    return nodes.First().Value;
            }
            return "";
        }

        public void DownloadImage()
        {
            try
            {
                var client = new WebClient();
                var downloadString =
                    client.DownloadString(
                        string.Format("http://webservice.fanart.tv/v3/music/{0}?api_key={1}", arid, apiKey));

                if (!string.IsNullOrWhiteSpace(downloadString))
                {
                    // Because . does not cross line breaks, group 2 holds everything after the
                    // first "url": up to the end of that line, provided artistthumb appears later
                    // on it.
                    var reg = new Regex("(\"url\":)((.*)artistthumb(.*))", RegexOptions.IgnoreCase);
                    var matches = reg.Matches(downloadString);
                    if (matches != null && matches.Count > 0)
                    {
                        var url = matches[0].Groups[2].Value;
                        url = url.Trim(new[] {' ', ',', '"'});
                        // GetFileName keeps only the last segment, x.jpg, which is saved to the
                        // working directory and replaces any file of that name.
                        wikiImage = Path.GetFileName(url.Replace('/', '\\'));
                        if (File.Exists(wikiImage))
                            File.Delete(wikiImage);
                        client.DownloadFile(url, wikiImage);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Downloading image failed : {0}", ex.Message);
                // Clearing the name keeps a failed or partial download out of the image element.
                wikiImage = string.Empty;
            }
        }
    }
}
