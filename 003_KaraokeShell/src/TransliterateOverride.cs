using System;
using System.Collections.ObjectModel;

namespace KaraokeShell
{         
    /// <summary>
    /// definition of Custom Transliterate Letters
    /// </summary>
    public class TransliterateOverride : ObservableCollection<TransliterateVM>
    {
        /// <summary>
        /// Load custom letters table from database
        /// </summary>
        public void LoadOverrideTable()
        {
            // clear 
            this.Clear();
            // Rows are read through the shared reader of App.configLibrary, so each vm.Read() takes
            // its fields from the current row.
            if (App.configLibrary.SelectData("SELECT * FROM TransliterateOverride ORDER BY GroupName, OrigLetter"))
            {
                while (App.configLibrary.sqReader.Read())
                {
                    var vm = new TransliterateVM();
                    vm.Read();
                    this.Add(vm);
                }
            }
        }

        /// <summary>
        /// Save the custom letter list to database
        /// </summary>
        public void SaveOverrideTable()
        {
            // remove all old entries first
            App.configLibrary.ExecuteData("DELETE FROM TransliterateOverride");

            // The table is emptied and rewritten as a whole, so the saved rows always match this
            // collection. Entries with no original letter are skipped.
            foreach (var vm in this)
            {
                if (!vm.OrigLetter.IsEmpty())
                {
                    App.configLibrary.SelectData("INSERT INTO TransliterateOverride (GroupName, OrigLetter, TransLetter) VALUES ('{0}', '{1}', '{2}')"
                    .FormatWith(EscapeSql(vm.Group), EscapeSql(vm.OrigLetter), EscapeSql(vm.TransLetter)));
                }
            }
        }

        private static string EscapeSql(string value)
        {
            // Null passes through unchanged; other values get single quotes doubled for the quoted
            // INSERT literals.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Update the transliterate dictionary with the custom
        /// </summary>
        public void UpdateCustomDictionary()
        {
            // custom letters to be added to transliterate lib
            Transliterate.dictionaryOverride.Clear();
            foreach (var vm in this)
            {
                if (!vm.OrigLetter.IsEmpty())
                {
                    // Only the first character of OrigLetter is used as the key. Of two entries with
                    // the same first character, the later one wins.
                    Transliterate.dictionaryOverride[vm.OrigLetter[0]] = vm.TransLetter;
                }
            }
        }
    }
}
