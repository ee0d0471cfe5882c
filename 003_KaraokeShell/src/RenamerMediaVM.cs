namespace KaraokeShell
{
    /// <summary>
    /// One row of the renamer's lists: the entity's name and artist and what the chosen rename
    /// makes of them.
    /// </summary>
    public class RenamerMediaVM : BindableClass
    {
        public long EntityKey { get { return Get<long>(); } set { Set(value); } }
        public int ListIndex { get { return Get<int>(); } set { Set(value); } }
        public string OriginalName { get { return Get<string>(); } set { Set(value); } }
        public string OriginalArtist { get { return Get<string>(); } set { Set(value); } }
        public string RenamedAs { get { return Get<string>(); } set { Set(value); } }
        public bool IsAffected { get { return Get<bool>(); } set { Set(value); } }
    }
}
