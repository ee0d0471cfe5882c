/*
 * Edits a value as free text in a box. Every change is passed to DataChanged unchanged, including
 * changes made through Text or ResetToDefault.
 */
using System.Windows.Controls;

namespace XmlConfigEdit
{
    /// <summary>
    /// Interaction logic for TextEditor.xaml
    /// </summary>
    public partial class TextEditor : BaseEditor
    {
        /// <summary>
        /// Hides the base Text; a BaseEditor reference reaches the base member.
        /// </summary>
        new public string Text
        {
            get { return textBox.Text; }
            set { textBox.Text = value; }
        }

        public TextEditor()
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
