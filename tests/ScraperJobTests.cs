/*
 * Runs the LastFM and MusicBrainzFanArt entry points inside a WorkingFolder while the process-wide
 * default web proxy points at a local Server. Each test then reads the scraped.xml the program
 * leaves behind. The constructor swaps the proxy in, and Dispose restores the saved proxy before
 * it disposes the server and the folder. Being in the WorkingFolder collection keeps these tests
 * from running in parallel with the other tests of that collection, which also change the current
 * directory.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Xml.Linq;
using WebServices;
using Xunit;

namespace KaraokeShell.Tests
{
    /// <summary>
    /// Each scraper job through the program's own entry point, its web services answered by the
    /// stubs/WebServices stand-in set as the proxy.
    /// </summary>
    [Collection("WorkingFolder")]
    public sealed class ScraperJobTests : IDisposable
    {
        /// <summary>
        /// A field initializer runs before the constructor body, so this captures the proxy in use
        /// before it is replaced, and Dispose can put it back.
        /// </summary>
        readonly IWebProxy proxy = System.Net.WebRequest.DefaultWebProxy;
        readonly Server server = new Server(0);
        readonly WorkingFolder folder = new WorkingFolder();
        string output;

        public ScraperJobTests()
        {
            System.Net.WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + server.Port);
        }

        public void Dispose()
        {
            System.Net.WebRequest.DefaultWebProxy = proxy;
            server.Dispose();
            folder.Dispose();
        }

        XElement Scrape(string program, int result, params string[] args)
        {
            // The entry point's return value must equal result. Whatever the program printed is
            // kept in output for the tests that inspect it.
            Assert.Equal(result, folder.Run(Assembly.Load(program), out output, args));
            // Returns null when the program wrote no report, and the MusicBrainz failure cases
            // assert exactly that.
            return File.Exists(folder.File("scraped.xml")) ? XElement.Load(folder.File("scraped.xml")) : null;
        }

        string[] Values(XElement report, params string[] names)
        {
            // Each name is read as an attribute first and falls back to a child element, so either
            // form is accepted. A name present as neither gives null.
            return names.Select(n => (string)report.Attribute(n) ?? (string)report.Element(n)).ToArray();
        }

        [Fact]
        public void LastFMArtistWritesReportAndDownloadsImage()
        {
            var report = Scrape("LastFM", 0, "depeche mode");

            Assert.Equal(new[] { "LastFM", "Artist", "Depeche Mode", "https://www.last.fm/music/Depeche+Mode", "electronic, synth-pop, new wave, 80s, alternative" },
                Values(report, "source", "type", "artist", "url", "tags"));
            Assert.True(File.Exists(folder.File((string)report.Element("image"))));
            Assert.StartsWith("Depeche Mode are an English electronic band", Assert.IsType<XCData>(report.Element("wiki").FirstNode).Value);
        }

        [Fact]
        public void LastFMAlbumWritesAlbumAndTracksOnePerLine()
        {
            var report = Scrape("LastFM", 0, "Depeche Mode", "Violator");

            Assert.Equal(new[] { "Album", "Violator" }, Values(report, "type", "album"));
            Assert.Equal("World in My Eyes\nSweetest Perfection\nPersonal Jesus\nHalo\nWaiting for the Night\nEnjoy the Silence\nPolicy of Truth\nBlue Dress\nClean",
                Assert.IsType<XCData>(report.Element("tracks").FirstNode).Value);
        }

        [Fact]
        public void LastFMUnknownArtistPrintsFailedResponseAndWritesEmptyReport()
        {
            var report = Scrape("LastFM", 0, "Nobody Known");

            Assert.Contains("<lfm status=\"failed\">", output);
            // Five empty strings mean the fields exist in the report but are blank, because a
            // missing field would give null instead.
            Assert.Equal(new[] { "", "", "", "", "" }, Values(report, "artist", "url", "image", "wiki", "tags"));
        }

        [Fact]
        public void MusicBrainzArtistWritesReportWithFourTagsAndFanartImage()
        {
            var report = Scrape("MusicBrainzFanArt", 0, "Depeche Mode");

            Assert.Equal(new[] { "MusicBrainz", "Depeche Mode", "English electronic band from Basildon", "electronic, synth-pop, new wave, 80s" },
                Values(report, "source", "artist", "wiki", "tags"));
            Assert.True(File.Exists(folder.File((string)report.Element("image"))));
        }

        [Fact]
        public void MusicBrainzArtistAndSongFindsArtistThroughRecording()
        {
            var report = Scrape("MusicBrainzFanArt", 0, "u2", "With or Without You");

            Assert.Equal(new[] { "U2", "Irish rock band" }, Values(report, "artist", "wiki"));
        }

        [Theory]
        [InlineData("Nobody Known")]
        [InlineData("U2", "No Such Song")]
        public void MusicBrainzUnknownArtistOrSongReturnsOneAndWritesNoReport(params string[] args)
        {
            // A return value of 1 together with a null report means no scraped.xml was written for
            // an unknown artist or song.
            Assert.Null(Scrape("MusicBrainzFanArt", 1, args));
        }
    }
}
