/*
 * Pairs a scraper's name with its path; it defines no behaviour.
 */
namespace KaraokeShell
{
    public class Scraper
    {
        public string scraperName;
        public string scraperPath;
    }
}
