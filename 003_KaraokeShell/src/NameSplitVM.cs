namespace KaraokeShell
{
    /// <summary>
    /// One row of a song name split list: the entity's name and the song and artist names it is
    /// split into.
    /// </summary>
    public class NameSplitVM : BindableClass
    {
        public long EntityKey { get { return Get<long>(); } set { Set(value); } }
        public bool IsIncluded { get { return Get<bool>(); } set { Set(value); } }
        public string OriginalName { get { return Get<string>(); } set { Set(value); } }
        public string SongName { get { return Get<string>(); } set { Set(value); } }
        public string ArtistName { get { return Get<string>(); } set { Set(value); } }
        public bool IsAffected { get { return Get<bool>(); } set { Set(value); } }
    }
}
