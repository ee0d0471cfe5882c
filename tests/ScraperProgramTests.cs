/*
 * Starts each scraper program with no arguments in a fresh WorkingFolder that already holds a
 * scraped.xml. It expects return code 1, the usage line in the printed output, and the earlier
 * report deleted.
 */
using System.IO;
using System.Reflection;
using Xunit;

namespace KaraokeShell.Tests
{
    [Collection("WorkingFolder")]
    public class ScraperProgramTests
    {
        public static Assembly LastFM => Assembly.Load("LastFM");
        public static Assembly MusicBrainzFanArt => Assembly.Load("MusicBrainzFanArt");

        [Theory]
        [InlineData("LastFM", "LastFM.exe <artist name> <album name>")]
        [InlineData("MusicBrainzFanArt", "MusicBrainzFanArt.exe <artist name> <song name>")]
        public void NoArgumentsPrintsUsageReturnsOneAndRemovesStaleReport(string assembly, string usage)
        {
            using (var folder = new WorkingFolder())
            {
                // A leftover report is written first, so the test can see the program remove it
                // even though it does no scraping.
                File.WriteAllText(folder.File("scraped.xml"), "<scraper/>");

                string output;
                int result = folder.Run(Assembly.Load(assembly), out output);

                Assert.Equal(1, result);
                Assert.Contains(usage, output);
                Assert.False(File.Exists(folder.File("scraped.xml")));
            }
        }
    }
}
