/*
 * Looks up an artist, or an artist's album, on the Last.fm web service and writes what it finds to
 * scraped.xml in the working folder. Main picks the lookup by the number of arguments. Each lookup
 * method downloads the XML reply and loads it into a DOM. It then opens the shared xmlWriter field
 * and fills a scraper element through the report helpers. The Get helpers read the DOM by XPath
 * and return empty strings instead of throwing, so a missing field gives an empty element rather
 * than a failed run, and the image lookup also saves the picture file beside the report.
 */
using System;
using System.Net;
using System.Text;
using System.Xml;
using System.Configuration;
using System.IO;
using System.Xml.XPath;

namespace LastFM
{
    class Program
    {
        /// <summary>
        /// Filled from the apikey app setting, falling back to a fixed default string when that
        /// setting is missing, empty or whitespace; it is escaped into every request URL.
        /// </summary>
        public string apiKey = string.Empty;
        /// <summary>
        /// Open only during one download call: it is set in DownloadName or DownloadAlbum, written
        /// through BuildReportNode and BuildReportAttr, and closed in their finally blocks.
        /// </summary>
        XmlWriter xmlWriter;

        public Program()
        {
            apiKey = ConfigurationManager.AppSettings["apikey"];
            if (string.IsNullOrWhiteSpace(apiKey))
                apiKey = "YOUR_API_KEY"; // Default api key.
        }

        /// <summary>
        /// Returns the process exit code: 0 when the chosen download succeeds, and 1 when it fails
        /// or when the argument count is neither 1 nor 2 and usage is printed. For example, one
        /// argument "U2" runs the artist lookup, while two arguments run the album lookup.
        /// </summary>
        static int Main(string[] args)
        {
            var rtn = 1;

            var program = new Program();

            // Removing the old report first means a run that fails before the writer is created
            // leaves no report from an earlier run behind.
            if (File.Exists("scraped.xml"))
                File.Delete("scraped.xml");

            switch (args.Length)
            {
                case 1:
                    rtn = program.DownloadName(args[0]);
                    break;
                case 2:
                    rtn = program.DownloadAlbum(args[0], args[1]);
                    break;
                default:
                    Console.WriteLine("LastFm scraper, TELVEVEX Software. 2014 (c)");
                    Console.WriteLine("Usage : ");
                    Console.WriteLine("LastFM.exe <artist name> <album name>");
                    Console.WriteLine("Sample: ");
                    Console.WriteLine("LastFM.exe \"U2\"");
                    Console.WriteLine("LastFM.exe \"Depeche Mode\" \"Greatest Hits\"");
                    break;
            }

            return rtn;
        }

        /// <summary>
        /// Returns 0 on success and 1 when any step throws, such as a network error or a reply that
        /// is not XML; the message is printed instead of being passed up.
        /// </summary>
        public int DownloadName(string name)
        {
            var rtn = 0;
            try
            {
                // Download the web page.
                var client = new WebClient();
                var response = client.DownloadString(string.Format("http://ws.audioscrobbler.com/2.0/?method=artist.getinfo&artist={0}&api_key={1}", Uri.EscapeDataString(name ?? ""), Uri.EscapeDataString(apiKey ?? "")));

                // Read the web page markup in to a dom.
                var dom = new XmlDocument();
                // LoadXml throws on malformed text, which the catch below turns into a return
                // value of 1.
                dom.LoadXml(response);

                // Conferm status.
                if (GetAttrValue(dom, "/lfm", "status").ToUpper() != "OK")
                    Console.WriteLine(response); // Dump the whole response out to the console.

                // Configure the output file.
                var settings = new XmlWriterSettings();
                settings.NewLineChars = "\r\n";
                settings.Encoding = Encoding.UTF8;
                settings.Indent = true;
                // Create replaces any existing file, and the report must then be written in order:
                // root start element, its attributes, the child elements, then the end.
                xmlWriter = XmlWriter.Create("scraped.xml", settings);
                // Attributes have to be written right after this start element and before any
                // child node, or the writer throws.
                xmlWriter.WriteStartElement("scraper");

                // Basic report information.
                BuildReportAttr("source", "LastFM");
                BuildReportAttr("type", "Artist");

                // Extract the artist information we need.
                BuildReportNode("artist", GetNodeText(dom, "//artist/name"));
                BuildReportNode("url", GetNodeText(dom, "//artist/url"));
                BuildReportNode("image", GetImage(dom, "//artist"));
                // The summary goes in as CDATA, so its text is kept as one block instead of having
                // <, > and & escaped.
                BuildReportNode("wiki", GetNodeText(dom, "//bio/summary"), true);
                BuildReportNode("tags", GetSeries(dom, "//artist/tags/tag", "name", ", "));

                // Flush pushes buffered output to the file before the finally block closes the
                // writer.
                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndDocument();
                xmlWriter.Flush();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Downloading artist info failed : {0}", ex.Message);
                rtn = 1;
            }
            finally
            {
                if (xmlWriter != null)
                    xmlWriter.Close();
            }

            return rtn;
        }

        /// <summary>
        /// Works like DownloadName but calls album.getinfo with both artist and album, reads album
        /// paths, and adds a tracks element; it uses the same 0 or 1 return rule.
        /// </summary>
        public int DownloadAlbum(string name, string album)
        {
            var rtn = 0;
            try
            {
                // Download the web page.
                var client = new WebClient();
                var response = client.DownloadString(string.Format("http://ws.audioscrobbler.com/2.0/?method=album.getinfo&artist={0}&album={1}&api_key={2}", Uri.EscapeDataString(name ?? ""), Uri.EscapeDataString(album ?? ""), Uri.EscapeDataString(apiKey ?? "")));

                // Read the web page markup in to a dom.
                var dom = new XmlDocument();
                dom.LoadXml(response);

                // Conferm status.
                if (GetAttrValue(dom, "/lfm", "status").ToUpper() != "OK")
                    Console.WriteLine(response); // Dump the whole response out to the console.

                // Configure the output file.
                var settings = new XmlWriterSettings();
                settings.NewLineChars = "\r\n";
                settings.Encoding = Encoding.UTF8;
                settings.Indent = true;
                xmlWriter = XmlWriter.Create("scraped.xml", settings);
                xmlWriter.WriteStartElement("scraper");

                // Basic report information.
                BuildReportAttr("source", "LastFM");
                BuildReportAttr("type", "Album");

                // Extract the album information we need.
                BuildReportNode("artist", GetNodeText(dom, "//album/artist"));
                BuildReportNode("album", GetNodeText(dom, "//album/name"));
                BuildReportNode("url", GetNodeText(dom, "//album/url"));
                BuildReportNode("image", GetImage(dom, "//album"));
                BuildReportNode("wiki", GetNodeText(dom, "//wiki/summary"), true);
                BuildReportNode("tags", GetSeries(dom, "//album/toptags/tag", "name", ", "));
                // Track names are joined with line breaks and kept as CDATA, so two tracks give
                // the two names on separate lines.
                BuildReportNode("tracks", GetSeries(dom, "//album/tracks/track", "name", "\r\n"), true);

                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndDocument();
                xmlWriter.Flush();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Downloading album info failed : {0}", ex.Message);
                rtn = 1;
            }
            finally
            {
                if (xmlWriter != null)
                    xmlWriter.Close();
            }

            return rtn;
        }

        /// <summary>
        /// Writes one child element holding the given text, escaped or as CDATA; callers must have
        /// an element open on xmlWriter.
        /// </summary>
        public void BuildReportNode(string name, string value, bool cData = false)
        {
            xmlWriter.WriteStartElement(name);
            if (cData)
                xmlWriter.WriteCData(value);
            else
                xmlWriter.WriteString(value);
            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Adds an attribute to the element currently open on xmlWriter; this is valid only before
        /// that element has any content.
        /// </summary>
        public void BuildReportAttr(string name, string value)
        {
            xmlWriter.WriteStartAttribute(name);
            xmlWriter.WriteString(value);
            xmlWriter.WriteEndAttribute();
        }

        /// <summary>
        /// Takes an XmlNode rather than a document so GetSeries can run relative paths such as
        /// "name" against each matched node. Returns the node's InnerText, which joins all
        /// descendant text, or an empty string when nothing matches or the XPath is invalid.
        /// </summary>
        public string GetNodeText(XmlNode xmlDoc, string xPath)
        {
            try
            {
                var node = xmlDoc.SelectSingleNode(xPath);
                if (node != null)
                    return node.InnerText;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Get xml node text failed, Path : {0}, Error : {1}", xPath, ex.Message);
            }
            return "";
        }

        /// <summary>
        /// Returns the named attribute of the first node matching xPath, or an empty string when
        /// either the node or the attribute is missing.
        /// </summary>
        public string GetAttrValue(XmlDocument xmlDoc, string xPath, string attrName)
        {
            try
            {
                var node = xmlDoc.SelectSingleNode(xPath);
                if (node != null)
                {
                    var attr = node.Attributes[attrName];
                    if (attr != null)
                        return attr.InnerText;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Get xml attribute failed, Path : {0}, Attr : {1}, Error : {2}", xPath, attrName, ex.Message);
            }
            return "";
        }

        /// <summary>
        /// Joins the text of one child of every node matching seriesPath, skipping blank items, and
        /// puts the separator only between kept items. For tags rock, blank and pop with ", " the
        /// result is "rock, pop"; no matches give an empty string.
        /// </summary>
        public string GetSeries(XmlDocument xmlDoc, string seriesPath, string seriesName, string seperator)
        {
            var rtn = "";
            try
            {
                var seriesNodes = xmlDoc.SelectNodes(seriesPath);
                if (seriesNodes != null)
                    foreach (XmlNode seriesNode in seriesNodes)
                    {
                        var seriesItem = GetNodeText(seriesNode, seriesName);
                        if (!string.IsNullOrWhiteSpace(seriesItem))
                        {
                            if (!string.IsNullOrWhiteSpace(rtn))
                                rtn += seperator;
                            rtn += seriesItem;
                        }
                    }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Get tags failed, Error : {0}", ex.Message);
            }
            return rtn;
        }

        /// <summary>
        /// Tries image sizes from largest to smallest under rootPath and stops at the first whose
        /// URL is non-blank and whose download writes more than zero bytes, returning the saved
        /// file name.
        /// </summary>
        public string GetImage(XmlDocument xmlDoc, string rootPath)
        {
            var rtn = "";
            try
            {
                var xPath = "";
                for (var xp = 0; ; xp++ )
                {
                    switch (xp)
                    {
                        case 0: xPath = "/image[@size=\"mega\"]"; break;
                        case 1: xPath = "/image[@size=\"extralarge\"]"; break;
                        case 2: xPath = "/image[@size=\"large\"]"; break;
                        case 3: xPath = "/image[@size=\"medium\"]"; break;
                        case 4: xPath = "/image[@size=\"small\"]"; break;
                        // Once all five sizes have been tried without a successful download, the
                        // loop ends here and returns an empty string, even if a URL was found
                        // earlier.
                        default: return "";
                    }
                    xPath = rootPath + xPath;
                    var imageFile = GetNodeText(xmlDoc, xPath);
                    if (!string.IsNullOrWhiteSpace(imageFile))
                    {
                        // The local file name is the last segment of the URL, so a URL ending in
                        // /abc.png is saved as abc.png in the working folder.
                        rtn = Path.GetFileName(imageFile);
                        if (DownloadFile(imageFile, rtn) > 0)
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Get tags failed, Error : {0}", ex.Message);
            }
            return rtn;
        }

        /// <summary>
        /// Returns the size in bytes of the saved file, or 0 when the download throws or no file
        /// exists afterwards. Any earlier file of that name is deleted first, so a failed download
        /// does not leave it behind.
        /// </summary>
        public long DownloadFile(string url, string localFileName)
        {
            try
            {
                var client = new WebClient();
                if (File.Exists(localFileName))
                    File.Delete(localFileName);
                client.DownloadFile(url, localFileName);
                if (File.Exists(localFileName))
                {
                    var fi = new FileInfo(localFileName);
                    return fi.Length;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Downloading file failed : {0}", ex.Message);
            }
            return 0;
        }
    }
}
