/*
 * Edits a file path as a BaseEditor: a text box holds the path, a browse button fills it from an
 * open-file dialog, and every text change, typed or picked, is passed to the base DataChanged.
 */
using System;
using System.Windows.Controls;

namespace XmlConfigEdit
{
    /// <summary>
    /// Interaction logic for FileEditor.xaml
    /// </summary>
    public partial class FileEditor : BaseEditor
    {
        #region Properties
        public string Text
        {
            get { return textBox.Text; }
            set { textBox.Text = value; }
        }
        private string fileTypes = "*.*";
        public string FileTypes
        {
            get { return fileTypes; }
            set { fileTypes = value; }
        }
        #endregion Properties

        public FileEditor()
        {
            InitializeComponent();
            editorControl = textBox;
        }

        private void btnPath_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog editFile = new System.Windows.Forms.OpenFileDialog();
            // Filter rejects a string that is not in description|pattern pairs, such as a bare
            // *.*, by throwing. The catch leaves the dialog usable without a filter.
            try
            {
                editFile.CheckFileExists = true;
                editFile.Filter = fileTypes;
            }
            catch (Exception) { }

            // Cancelling the dialog leaves the current text unchanged.
            if (editFile.ShowDialog() != System.Windows.Forms.DialogResult.OK) return;

            textBox.Text = editFile.FileName;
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
