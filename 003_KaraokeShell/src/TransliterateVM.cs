using System.Data;

namespace KaraokeShell
{
    /// <summary>
    /// ViewModel for custom Transliterate Letters
    /// </summary>
    public class TransliterateVM : BindableClass
    {
        /// <summary>
        /// Group Name as labels in the ListBox
        /// </summary>
        public string Group
        {
            get { return this.Get<string>(); }
            set { this.Set(value); }
        }

        /// <summary>
        /// Original text
        /// </summary>
        public string OrigLetter
        {
            get { return this.Get<string>(); }
            set { this.Set(value); }
        }

        /// <summary>
        /// Translated text
        /// </summary>
        public string TransLetter
        {
            get { return this.Get<string>(); }
            set { this.Set(value); }
        }

        // bindable object methods
        public int Create()
        {
            return 0;
        }

        /// <summary>
        /// Expects the config library reader to be positioned on a TransliterateOverride row.
        /// </summary>
        public void Read()
        {
            Group = App.configLibrary.GetString("GroupName");
            OrigLetter = App.configLibrary.GetString("OrigLetter");
            TransLetter = App.configLibrary.GetString("TransLetter");
        }

        public void Update()
        {
            // no item update
        }

        public void Delete()
        {
            // no item delete
        }
    }
}
