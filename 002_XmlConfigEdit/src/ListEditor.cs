using System;
using System.Text;
using System.Windows.Controls;

namespace XmlConfigEdit
{
    /// <summary>
    /// Interaction logic for ListEditor.xaml
    /// </summary>
    public partial class ListEditor : BaseEditor
    {
        private string _delimiter = ",";
        public string listDelimiter
        {
            get { return _delimiter; }
            // Null or empty is ignored so Split and Replace always have a usable delimiter.
            set {
                    if (!string.IsNullOrEmpty( value ))
                    _delimiter = value;
                }
        }
        new public string Text
        {
            get
            {
                // Each edited line becomes one element, e.g. "a\r\nb\r\n" gives "a,b" with the
                // default delimiter; the line break after the last line adds no empty element.
                return textBox.Text.TrimEnd('\r', '\n').Replace("\r\n", listDelimiter);
            }
            set
            {
                StringBuilder editVal = new StringBuilder();
                // Empty entries are dropped, so "a,,b" shows as two lines; each item is trimmed.
                string[] elements = value.Split(new string[] { _delimiter }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string item in elements)
                {
                    editVal.Append(item.Trim() + "\r\n");
                }
                textBox.Text = editVal.ToString();
            }
        }

        public ListEditor()
        {
            InitializeComponent();
            // set control to monitor key pressed event 
            editorControl = textBox;
        }

        private void textBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Reports the delimited form returned by Text, not the raw multi-line text.
            DataChanged(e, Text);
        }

        public override void ResetToDefault(string value)
        {
            Text = value;
        }
    }
}
