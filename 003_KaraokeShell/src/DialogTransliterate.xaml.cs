/*
 * Lets the user try transliteration live, edit and save an override table, and browse the full
 * built-in character table. The constructor loads the overrides and binds them to the grid. OK
 * saves them, applies them to the custom dictionary and recomputes the preview. The all-characters
 * list is built the first time its tab is shown.
 */
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using System;
using System.Windows;
using System.Windows.Controls;

namespace KaraokeShell
{
    public partial class DialogTransliterate : MetroWindow
    {
        public TransliterateOverride OverrideDic { get { return overrideDic; } }
        /// <summary>
        /// Filled by LoadOverrideTable in the constructor; the grid edits this same instance, so
        /// SaveOverrideTable in the OK handler writes what the user changed.
        /// </summary>
        private TransliterateOverride overrideDic = new TransliterateOverride(); 

        public DialogTransliterate()
        {
            InitializeComponent();
            this.overrideDic.LoadOverrideTable();
            this.dgOverride.ItemsSource = this.OverrideDic;
        }

        /// <summary>
        /// cancel button clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// text change
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txtOrigText_TextChanged(object sender, TextChangedEventArgs e)
        {
            this.txtTransText.Text = Transliterate.Unidecode(this.txtOrigText.Text);
        }

        /// <summary>
        /// ok button clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // The table is saved and applied to the dictionary before the preview is recomputed,
            // so the sample text reflects the new entries; the text handler ignores its event
            // argument, which is why null is passed.
            this.OverrideDic.SaveOverrideTable();
            this.OverrideDic.UpdateCustomDictionary();
            this.txtOrigText_TextChanged(sender,null);
            await DialogManager.ShowMessageAsync(this, App.GetResource("COMMON_INFO"), App.GetResource("DIALOG_TRANSLITERATE_SAVED"));
        }

        /// <summary>
        /// tab page changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged also reaches this handler from selector controls inside the tabs,
            // so the empty-list check keeps the list from being rebuilt or duplicated after the
            // first fill.
            if (this.tabAll.IsSelected
                && this.lwAll.Items.Count < 1)
            {
                string strTmp = string.Empty;
                int block = 0;
                char cLetter;
                string strValue;

                // Block numbers are tried from 0 up to one less than the dictionary's count;
                // numbers with no entry are skipped by TryGetValue.
                for (block = 0; block < Transliterate.characters.Count; block++)
                {
                    string[] characterSet = null;
                    if (Transliterate.characters.TryGetValue(block, out characterSet))
                    {
                        int setLength = characterSet.Length;
                        for (int index = 0; index < setLength; index++)
                        {
                            // Each block covers 256 code units: block 0x30 with index 0x42 gives
                            // (0x30 << 8) + 0x42 = U+3042.
                            cLetter = (char)((block << 8) + index);
                            strValue = characterSet[index];
                            strTmp = string.Format("{0} : {1}", cLetter, strValue).Trim();
                            if (!string.IsNullOrWhiteSpace(strTmp))
                            {
                                this.lwAll.Items.Add(strTmp);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Window loaded
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void MetroWindow_Loaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
