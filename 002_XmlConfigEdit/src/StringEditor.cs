/*
 * Edits a value as a single text box. Every change to the box is reported through DataChanged,
 * including changes made through Text or ResetToDefault.
 */
using System.Windows.Controls;

namespace XmlConfigEdit
{
    /// <summary>
    /// Interaction logic for StringEditor.xaml
    /// </summary>
    public partial class StringEditor : BaseEditor
    {
        /// <summary>
        /// Hides the base Text, so it is reached only through a StringEditor reference.
        /// </summary>
        new public string Text
        {
            get { return textBox.Text; }
            set { textBox.Text = value; }
        }

        public StringEditor()
        {
            InitializeComponent();
            // set control to monitor key pressed event 
            editorControl = textBox;
        }

        private void textBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            DataChanged(e, textBox.Text);
        }

        public override void ResetToDefault(string value)
        {
            Text = value;
        }
    }
}
