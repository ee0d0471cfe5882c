/*
 * Holds the search options as bindable properties: a match-type index, the keyword, and six
 * nullable flags for where to search. Every value is stored and read through BindableClass's Get
 * and Set.
 */
namespace KaraokeShell
{
    public class SearchVM : BindableClass
    {
        /// <summary>
        /// Search type
        /// </summary>
        public int SearchType
        {
            get { return this.Get<int>(); }
            set { this.Set(value); }
        }

        /// <summary>
        /// Search keyword
        /// </summary>
        public string Keyword
        {
            get { return this.Get<string>(); }
            set { this.Set(value); }
        }

        /// <summary>
        /// Search where
        /// </summary>
        public bool? SearchInSongs
        {
            // A nullable bool matches the type of a WPF CheckBox's IsChecked, so each flag can
            // bind to a check box directly.
            get { return this.Get<bool?>(); }
            set { this.Set(value); }
        }

        public bool? SearchInArtists
        {
            get { return this.Get<bool?>(); }
            set { this.Set(value); }
        }

        public bool? SearchInFolders
        {
            get { return this.Get<bool?>(); }
            set { this.Set(value); }
        }

        public bool? SearchInWiki
        {
            get { return this.Get<bool?>(); }
            set { this.Set(value); }
        }

        public bool? SearchInLyrics
        {
            get { return this.Get<bool?>(); }
            set { this.Set(value); }
        }

        public bool? SearchInFiles
        {
            get { return this.Get<bool?>(); }
            set { this.Set(value); }
        }

        public SearchVM()
        {
            // The defaults are type 0, an empty keyword and song names as the only place searched.
            SearchType = 0;
            Keyword = string.Empty;
            SearchInSongs = true;
            SearchInArtists = false;
            SearchInFolders = false;
            SearchInWiki = false;
            SearchInLyrics = false;
            SearchInFiles = false;
        }
    }
}
