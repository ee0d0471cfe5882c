/*
 * Renders pages of the Default web template against fixed XML strings and looks for the links,
 * form fields and text that the request handler acts on. The last test closes an HttpListener
 * while an accept is still pending, hands that result to WebRequest.ListenerCallback, and passes
 * only if the callback returns without throwing.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Xsl;
using Xunit;

namespace KaraokeShell.Tests
{
    /// <summary>
    /// Each page of the shipped web remote template, with its include put in place as
    /// Configuration.TemplatePageInclude does, compiled and run over XML of the shape the handler exports.
    /// </summary>
    public class WebRemoteTests
    {
        // MediaLibrary.ExportDataToXMLFile; the queue export adds the Participant* and QueueID rows.
        const string Media = "<MediaLibrary><Config><LibraryKey>2</LibraryKey><Message>Queue is full</Message><RequestName>1</RequestName>"
            + "<RequestPicture>1</RequestPicture><IsAdmin>1</IsAdmin><ParticipantName>Ann</ParticipantName><ParticipantSortAs>SORTNEW</ParticipantSortAs>"
            + "<ParticipantPicture>/C:/KS/Temp/10_0_0_5_0.jpg</ParticipantPicture><SearchInCurrentFolder>1</SearchInCurrentFolder><IPAddress>10.0.0.5</IPAddress>"
            + "<AdminOnlyControl>0</AdminOnlyControl></Config><Navigation><ParentKey>5</ParentKey><ParentPath Key=\"5\">Pop</ParentPath><ParentFolder>Pop</ParentFolder>"
            + "<LibraryName>Home</LibraryName><LibraryKey>2</LibraryKey><StartPos>1</StartPos><StopPos>25</StopPos><TotalEntities>40</TotalEntities>"
            + "<NextPage>?action=folder&amp;id=5&amp;start=25&amp;lib=2</NextPage></Navigation>"
            + "<Entity><LibraryKey>2</LibraryKey><EntityKey>7</EntityKey><EntityType>1</EntityType><Name>Song</Name><Description>Singer</Description>"
            + "<Logo>/D:/Lib/Images/7.jpg</Logo><HitCount>3</HitCount><Excluded>0</Excluded><Lyrics>la&lt;br&gt;la</Lyrics><EntityKey></EntityKey>"
            + "<Participant>Ann</Participant><ParticipantPicture>/C:/KS/Temp/10_0_0_5_0.jpg</ParticipantPicture><ParticipantAddress>10.0.0.5</ParticipantAddress>"
            + "<QueueID>4</QueueID></Entity><Entity><EntityKey>9</EntityKey><EntityType>0</EntityType><Name>Rock</Name><LibraryKey>2</LibraryKey></Entity></MediaLibrary>";

        // Libraries.ExportDataToXMLFile
        const string Libraries = "<MediaLibrary><Config><LibraryKey>2</LibraryKey></Config><Libraries>"
            + "<Library><LibraryKey>2</LibraryKey><Name>Home</Name><Image>/D:/Lib/Images/lib.jpg</Image><MediaCount>40</MediaCount><IsIncluded>1</IsIncluded></Library>"
            + "<Library><LibraryKey>3</LibraryKey><Name>Other</Name><Image>/x.jpg</Image><MediaCount>1</MediaCount><IsIncluded>0</IsIncluded></Library></Libraries></MediaLibrary>";

        // Participants.ExportDataToXMLFile
        const string Participants = "<MediaLibrary><Participants><Config><IsAdmin>1</IsAdmin></Config><Participant><ParticipantKey>3</ParticipantKey>"
            + "<Participant>Ann</Participant><IpAddress>10.0.0.5</IpAddress><IsBanned>1</IsBanned><Status>Banned</Status>"
            + "<ParticipantPicture>/C:/KS/Temp/10_0_0_5_0.jpg</ParticipantPicture></Participant></Participants></MediaLibrary>";

        // Configuration.ExportDataToXMLFile: config.xml itself
        const string Config = "<Configuration><Common><PortNumber Description=\"Port\">80</PortNumber></Common><LyricDownloaders>"
            + "<Downloader Name=\"a\"><Path>a.exe</Path></Downloader><Downloader Name=\"b\"><Path>b.exe</Path></Downloader></LyricDownloaders></Configuration>";

        /// <summary>
        /// Reads the page from Templates/Default under the test binaries' base directory. Each
        /// include tag is replaced by the text of the named file from the same folder, so the
        /// result compiles as one stylesheet.
        /// </summary>
        static string Render(string page, string xml)
        {
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Templates", "Default");
            string xsl = Regex.Replace(File.ReadAllText(Path.Combine(folder, page)), "<include file=\"(.*)\"/>",
                m => File.ReadAllText(Path.Combine(folder, m.Groups[1].Value)));
            var transform = new XslCompiledTransform();
            // Trim removes leading whitespace, which XmlReader would reject if it came before an
            // XML declaration.
            transform.Load(XmlReader.Create(new StringReader(xsl.Trim())));
            var html = new StringWriter();
            // No XSLT argument list is given, so the page sees only the XML string.
            transform.Transform(XmlReader.Create(new StringReader(xml)), null, html);
            return html.ToString();
        }

        /// <summary>
        /// Each row names a page, the export it reads and the fragments to look for. The hrefs are
        /// expected with &amp;amp;, because ampersands in attribute values come out escaped. The
        /// entity row expects la&lt;br&gt;la although the Lyrics element holds it as escaped text,
        /// so that page must emit the text without escaping it. In the home row, library 3 has
        /// IsIncluded 0, so no link to it may appear.
        /// </summary>
        [Theory]
        [InlineData("top.html", Media, "<h1>Pop</h1>", "href=\"/?action=entity&amp;id=7&amp;lib=2\"", "href=\"/?action=folder&amp;id=9&amp;lib=2\"", "src=\"/D:/Lib/Images/7.jpg\"")]
        [InlineData("folder.html", Media, "href=\"/?action=folder&amp;id=5&amp;lib=2\"", "viewas=song", "href=\"/?action=folder&amp;id=5&amp;start=25&amp;lib=2\"")]
        [InlineData("search.html", Media, "Search: Pop", "1 - 25 of 40", "href=\"/?action=entity&amp;id=7&amp;lib=2\"")]
        [InlineData("entity.html", Media, "action=\"/?action=play&amp;id=7&amp;lib=2\"", "name=\"participant\" value=\"Ann\"", "name=\"picture\"", "la<br>la", "name=\"SongName\"")]
        [InlineData("vote.html", Media, "Song", "href=\"/?action=votescore&amp;score=100\"")]
        [InlineData("queue.html", Media, "src=\"/C:/KS/Temp/10_0_0_5_0.jpg\"", "href=\"/?action=queuedel&amp;id=4\"", "href=\"/?action=queueup&amp;id=4\"", "action=queueclear")]
        [InlineData("powersearch.html", Media, "name=\"searchin\"", "value=\"LYRICS\"")]
        [InlineData("usersettings.html", Media, "action=\"/?action=setusersettings\"", "name=\"radioSortAs\" value=\"SORTPOPULARITY\"", "name=\"searchCurrentOnly\"", "name=\"remotecode\"")]
        [InlineData("message.html", Media, "Queue is full")]
        [InlineData("maintenance.html", Media, "maintenance")]
        [InlineData("adminlogin.html", Media, "name=\"admin\"", "name=\"pass\"")]
        [InlineData("home.html", Libraries, "href=\"/?action=folder&amp;id=0&amp;lib=2\"", "src=\"/D:/Lib/Images/lib.jpg\"", "!lib=3")]
        [InlineData("adminlibraryselect.html", Libraries, "name=\"cb-2\" value=\"on\"", "name=\"cb-3\" value=\"off\"")]
        [InlineData("adminparticipants.html", Participants, "href=\"/?action=unban&amp;id=3\"", "href=\"/?action=votestate&amp;id=3&amp;value=0\"")]
        [InlineData("adminhome.html", Config, "href=\"/?action=adminpage\"")]
        [InlineData("adminpage.html", Config, "href=\"/?action=votecancel\"", "href=\"/?action=stop&amp;return=adminpage\"")]
        [InlineData("adminconfigedit.html", Config, "name=\"Configuration-Common-PortNumber\"", "value=\"configedit\"", "value=\"yes\"", "!Downloader")]
        public void EachPageRendersTheExportedXmlWithTheHandlersActions(string page, string xml, params string[] expected)
        {
            string html = Render(page, xml);

            // Every page must begin with the HTML5 doctype before any fragment is checked.
            Assert.StartsWith("<!DOCTYPE html>", html);
            // "!" marks what must not be there: a library hidden from singers, a repeated config node (no single path).
            foreach (string part in expected)
            {
                // Substring(1) drops the marker before searching for the text that must be absent.
                if (part.StartsWith("!"))
                    Assert.DoesNotContain(part.Substring(1), html);
                else
                    Assert.Contains(part, html);
            }
        }

        [Fact]
        public void AnAcceptPendingWhenTheListenerClosesEndsQuietly()
        {
            // Port 0 makes the OS pick a free loopback port. Stopping the TcpListener releases
            // that port so the HttpListener can take it.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();

            var listener = new HttpListener();
            // HttpListener only accepts a prefix that ends in a slash.
            listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
            listener.Start();
            // No callback is given, which leaves the accept pending. The listener is passed as the
            // AsyncState of the result that is handed to the callback below.
            IAsyncResult pending = listener.BeginGetContext(null, listener);
            listener.Close();

            // the callback the shell's listener is given; it runs on a pool thread, where a throw ends the process
            WebRequest.ListenerCallback(pending);
        }
    }
}
