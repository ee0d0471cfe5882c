using System.Windows.Controls;

namespace XmlConfigEdit
{
    /// <summary>
    /// Interaction logic for FontEditor.xaml
    /// </summary>
    public partial class FontEditor : BaseEditor
    {
        /// <summary>
        /// Hides the base Text, so it is used only through a FontEditor reference. With no font
        /// selected it reads "".
        /// </summary>
        new public string Text
        {
            get { return System.Convert.ToString(fontBox.SelectedValue); }
            set { fontBox.SelectedValue = value; }
        }

        public override void ResetToDefault(string value)
        {
            Text = value;
        }

        public FontEditor()
        {
            InitializeComponent();
            // set control to monitor key pressed event 
            editorControl = fontBox;
            // The items are the family names of the installed fonts, e.g. "Arial".
            foreach (var family in System.Windows.Media.Fonts.SystemFontFamilies)
                fontBox.Items.Add(family.Source);
        }

        private void fontBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A cleared selection gives a null SelectedValue; skipping it avoids a throw.
            if (fontBox.SelectedValue != null)
            {
                DataChanged(e, fontBox.SelectedValue.ToString());
            }
        }
    }
}
