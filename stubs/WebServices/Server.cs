// Stand-in for the outside web services Karaoke Shell calls: Last.fm (ws.audioscrobbler.com),
// MusicBrainz (musicbrainz.org), fanart.tv (webservice.fanart.tv), the image hosts their answers
// name, and the shell's update site (www.updates.example). It is reached as an HTTP proxy, so the
// programs keep their own URLs, and it answers from data.xml beside it.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Xml.Linq;

namespace WebServices
{
    public sealed class Server : IDisposable
    {
        const string LastFMImages = "lastfm.freetls.fastly.net";
        const string FanartImages = "assets.fanart.tv";
        static readonly XNamespace MusicBrainzNs = "http://musicbrainz.org/ns/mmd-2.0#";

        readonly XElement data;
        readonly TcpListener listener;

        static int Main(string[] args)
        {
            var server = new Server(args.Length > 0 ? int.Parse(args[0]) : 8089);
            Console.WriteLine("Web services stand-in listening on 127.0.0.1:{0}", server.Port);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }

        /// <summary>
        /// Starts listening on 127.0.0.1 at once; port 0 takes a free port (see Port).
        /// </summary>
        public Server(int port)
        {
            data = XElement.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.xml"));
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        public void Dispose()
        {
            listener.Stop();
        }

        void Listen()
        {
            try
            {
                while (true)
                {
                    var client = listener.AcceptTcpClient();
                    ThreadPool.QueueUserWorkItem(_ => Serve(client));
                }
            }
            catch (Exception)
            {
                // The listener was stopped.
            }
        }

        /// <summary>
        /// Reads one proxy-form request ("GET http://host/path?query HTTP/1.1" and its headers),
        /// writes the answer and closes the connection.
        /// </summary>
        void Serve(TcpClient client)
        {
            try
            {
                using (client)
                {
                    var stream = client.GetStream();
                    var reader = new StreamReader(stream, Encoding.ASCII);
                    // Only the request line and headers are read: the method is never checked and
                    // any body is left unread, unlike the real services.
                    var request = reader.ReadLine();
                    while (!string.IsNullOrEmpty(reader.ReadLine()))
                    {
                    }

                    var status = "200 OK";
                    string type;
                    var body = Answer(new Uri(request.Split(' ')[1]), ref status, out type);
                    var head = Encoding.ASCII.GetBytes(string.Format("HTTP/1.1 {0}\r\nContent-Type: {1}\r\nContent-Length: {2}\r\nConnection: close\r\n\r\n", status, type, body.Length));
                    stream.Write(head, 0, head.Length);
                    stream.Write(body, 0, body.Length);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Request failed : {0}", ex.Message);
            }
        }

        /// <summary>
        /// Dispatches on the requested URI's host, each answering as that service does; anything
        /// not found is a 404.
        /// </summary>
        byte[] Answer(Uri uri, ref string status, out string type)
        {
            type = "text/xml; charset=utf-8";
            var query = HttpUtility.ParseQueryString(uri.Query);
            XElement answer = null;
            switch (uri.Host)
            {
                case "ws.audioscrobbler.com":
                    answer = LastFM(query["method"], Find(query["artist"]), query["album"]);
                    break;
                case "musicbrainz.org":
                    answer = MusicBrainz(uri.AbsolutePath, query["query"] ?? "");
                    break;
                case "webservice.fanart.tv":
                    var artist = data.Elements("artist").FirstOrDefault(a => "/v3/music/" + (string)a.Attribute("id") == uri.AbsolutePath);
                    if (artist == null)
                        break;
                    type = "application/json; charset=utf-8";
                    return Encoding.UTF8.GetBytes(Fanart(artist));
                case "www.updates.example":
                    var version = (string)data.Element("update").Attribute("version");
                    if (uri.AbsolutePath == "/products/ks/karaokeshell.version.xml")
                        answer = new XElement("product", new XElement("name", "Karaoke Shell"), new XElement("version", version));
                    else if (uri.AbsolutePath == "/products/ks/ks_setup.exe")
                    {
                        type = "application/octet-stream";
                        return Encoding.ASCII.GetBytes(string.Format("Karaoke Shell {0} setup (stand-in)\r\n", version));
                    }
                    break;
                case LastFMImages:
                case FanartImages:
                    var jpeg = uri.AbsolutePath.EndsWith(".jpg");
                    if (!jpeg && !uri.AbsolutePath.EndsWith(".png"))
                        break;
                    type = jpeg ? "image/jpeg" : "image/png";
                    return Image(uri.AbsolutePath, jpeg);
            }
            if (answer != null)
                return Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?>\n" + answer);

            status = "404 Not Found";
            type = "text/plain";
            return Encoding.ASCII.GetBytes("Not found");
        }

        /// <summary>
        /// Last.fm's artist.getinfo and album.getinfo: an "lfm" document with status "ok", or
        /// status "failed" and the error when the artist or album is unknown.
        /// </summary>
        static XElement LastFM(string method, XElement artist, string albumName)
        {
            var album = artist?.Elements("album").FirstOrDefault(a => Same((string)a.Attribute("name"), albumName));
            var tags = artist?.Elements("tag").Select(t => new XElement("tag", new XElement("name", t.Value)));
            switch (method)
            {
                case "artist.getinfo":
                    if (artist == null)
                        return Lfm("failed", new XElement("error", new XAttribute("code", 6), "The artist you supplied could not be found"));
                    var url = (string)artist.Attribute("url");
                    return Lfm("ok", new XElement("artist",
                        new XElement("name", Name(artist)),
                        new XElement("mbid", (string)artist.Attribute("id")),
                        new XElement("url", url),
                        Images(artist),
                        new XElement("tags", tags),
                        new XElement("bio", new XElement("summary", Summary(artist.Element("bio"), url)))));
                case "album.getinfo":
                    if (album == null)
                        return Lfm("failed", new XElement("error", new XAttribute("code", 6), "Album not found"));
                    var albumUrl = (string)artist.Attribute("url") + "/" + ((string)album.Attribute("name")).Replace(' ', '+');
                    return Lfm("ok", new XElement("album",
                        new XElement("name", (string)album.Attribute("name")),
                        new XElement("artist", Name(artist)),
                        new XElement("mbid", (string)album.Attribute("id")),
                        new XElement("url", albumUrl),
                        Images(album),
                        new XElement("tracks", album.Elements("track").Select((t, i) => new XElement("track", new XAttribute("rank", i + 1), new XElement("name", t.Value)))),
                        new XElement("toptags", tags),
                        new XElement("wiki", new XElement("summary", Summary(album.Element("wiki"), albumUrl)))));
            }
            return Lfm("failed", new XElement("error", new XAttribute("code", 3), "Invalid Method - No method with that name in this package"));
        }

        static XElement Lfm(string status, XElement content)
        {
            return new XElement("lfm", new XAttribute("status", status), content);
        }

        static string Summary(XElement text, string url)
        {
            return string.Format("{0} <a href=\"{1}\">Read more on Last.fm</a>", text.Value, url);
        }

        static XElement[] Images(XElement item)
        {
            var key = ((string)item.Attribute("id")).Replace("-", "");
            return new[] { "small", "medium", "large", "extralarge", "mega" }
                .Select(size => new XElement("image", new XAttribute("size", size), string.Format("http://{0}/i/u/{1}/{2}.png", LastFMImages, size, key)))
                .ToArray();
        }

        /// <summary>
        /// MusicBrainz's artist search (query="name" or query=arid:id) and recording search
        /// (query="song" AND artist:"name"); nothing found gives an empty list.
        /// </summary>
        XElement MusicBrainz(string path, string query)
        {
            XElement list;
            if (path.StartsWith("/ws/2/recording"))
            {
                var match = Regex.Match(query, "^\"(.*)\" AND artist:\"(.*)\"$");
                var tracks = data.Elements("artist").Where(a => Same(Name(a), match.Groups[2].Value))
                    .SelectMany(a => a.Descendants("track")).Where(t => Same(t.Value, match.Groups[1].Value));
                list = new XElement("recording-list", tracks.Select(t => new XElement("recording",
                    new XElement("title", t.Value),
                    new XElement("artist-credit", new XElement("name-credit", Artist(t.Parent.Parent, false))),
                    new XElement("release-list", new XElement("release", new XElement("title", (string)t.Parent.Attribute("name")))))));
            }
            else
            {
                // Matches whole names only, ignoring case, whereas MusicBrainz's search is fuzzy
                // and also returns near matches with a score.
                var artists = data.Elements("artist").Where(a => query.StartsWith("arid:") ? (string)a.Attribute("id") == query.Substring(5) : Same(Name(a), query.Trim('"')));
                list = new XElement("artist-list", artists.Select(a => Artist(a, true)));
            }
            list.Add(new XAttribute("count", list.Elements().Count()), new XAttribute("offset", 0));

            var metadata = new XElement("metadata", list);
            foreach (var element in metadata.DescendantsAndSelf())
                element.Name = MusicBrainzNs + element.Name.LocalName;
            return metadata;
        }

        static XElement Artist(XElement artist, bool details)
        {
            return new XElement("artist", new XAttribute("id", (string)artist.Attribute("id")),
                new XElement("name", Name(artist)),
                details ? new XElement("disambiguation", (string)artist.Attribute("disambiguation")) : null,
                details ? new XElement("tag-list", artist.Elements("tag").Select(t => new XElement("tag", new XAttribute("count", 1), new XElement("name", t.Value)))) : null);
        }

        /// <summary>
        /// fanart.tv's music answer, printed one property per line as the service prints it.
        /// </summary>
        static string Fanart(XElement artist)
        {
            return string.Format(@"{{
  ""name"": ""{0}"",
  ""mbid_id"": ""{1}"",
  ""artistthumb"": [
    {{
      ""id"": ""1"",
      ""url"": ""http://{2}/fanart/music/{1}/artistthumb/{3}.jpg"",
      ""likes"": ""0""
    }}
  ]
}}
", Name(artist), (string)artist.Attribute("id"), FanartImages, Name(artist).ToLowerInvariant().Replace(' ', '-'));
        }

        /// <summary>
        /// A small image in the format the path names, its colour taken from the path.
        /// </summary>
        static byte[] Image(string path, bool jpeg)
        {
            using (var bitmap = new Bitmap(16, 16))
            using (var graphics = Graphics.FromImage(bitmap))
            using (var stream = new MemoryStream())
            {
                // Every image is a 16 by 16 square of one colour rather than a real picture. The
                // OR with 0xFF000000 sets the alpha byte so the colour is opaque.
                graphics.Clear(Color.FromArgb(path.GetHashCode() | unchecked((int)0xFF000000)));
                bitmap.Save(stream, jpeg ? ImageFormat.Jpeg : ImageFormat.Png);
                return stream.ToArray();
            }
        }

        XElement Find(string name)
        {
            return data.Elements("artist").FirstOrDefault(a => Same(Name(a), name));
        }

        static string Name(XElement artist)
        {
            return (string)artist.Attribute("name");
        }

        static bool Same(string a, string b)
        {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }
    }
}
