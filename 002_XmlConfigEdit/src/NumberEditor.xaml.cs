/*
 * Text-box editor for numeric values: typed input is limited to digits, and every text change is
 * passed on through DataChanged.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
namespace XmlConfigEdit
{
    /// <summary>
    /// Interaction logic for NumberEditor.xaml
    /// </summary>
    public partial class NumberEditor : BaseEditor
    {
        public string Text { 
            get{return textBox.Text;}
            set{textBox.Text = value;}
        }

       
        public NumberEditor()
        {
            InitializeComponent();
      
            editorControl = textBox;
        }

        private void textBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Checks only the newly typed text, so "7" passes while "-", "." or "a" are rejected,
            // and negative or decimal numbers cannot be typed.
            var regex = new System.Text.RegularExpressions.Regex("^[0-9]*\\d*$");
            e.Handled = !(regex.IsMatch(e.Text));
        }

        private void textBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            DataChanged(e, textBox.Text);
        }

        public override void ResetToDefault(string value)
        {
            this.Text = value;            
        }
    }
}
