/*
 * Wraps a date picker as a BaseEditor: Text reads and writes the picker's text, each selection
 * change passes the new text to the base DataChanged, and ResetToDefault(value) puts the given
 * text back.
 */
using System.Windows.Controls;

namespace XmlConfigEdit
{
    /// <summary>
    /// Interaction logic for DateEditor.xaml
    /// </summary>
    public partial class DateEditor : BaseEditor
    {
        public string Text
        {
            get { return datePicker.Text; }
            set { datePicker.Text = value; }
        }

        public DateEditor()
        {
            InitializeComponent();
            editorControl = datePicker;
        }

        private void datePicker_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            DataChanged(e, datePicker.Text);
        }

        public override void ResetToDefault(string value)
        {
            Text = value;
        }
    }
}
