/*
 * Holds a voter's number, name and score as settable properties.
 */
namespace KaraokeShell
{
    public class Voter
    {
        public int VoterNumber {get; set;}
        public string VoterName { get; set; }
        public int VoterScore { get; set; }
    }
}
