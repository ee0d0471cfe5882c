using System.Windows;
using System.Windows.Controls;

namespace KaraokeShell
{
    /// <summary>
    /// Interaction logic for ucPlayerParamsButton.xaml
    /// </summary>
    public partial class ucPlayerParamsButton : UserControl
    {
        /// <summary>
        /// The box the macros go into, set from XAML with a binding to the TextBox beside the
        /// button.
        /// </summary>
        public static readonly DependencyProperty TargetTextBoxProperty = DependencyProperty.Register(
            "TargetTextBox", typeof(TextBox), typeof(ucPlayerParamsButton), new PropertyMetadata(null));

        public TextBox TargetTextBox
        {
            get { return (TextBox)GetValue(TargetTextBoxProperty); }
            set { SetValue(TargetTextBoxProperty, value); }
        }

        public ucPlayerParamsButton()
        {
            InitializeComponent();
        }

        private void btnParamsMacro_Click(object sender, RoutedEventArgs e)
        {
            menuParams.PlacementTarget = btnParamsMacro;
            menuParams.IsOpen = true;
        }

        /// <summary>
        /// Inserts the macro of the clicked item (its Tag, as MediaHandler.CompileParams expands it)
        /// at the caret; selected text is kept, and the caret moves past the insert.
        /// </summary>
        private void menuParam_Click(object sender, RoutedEventArgs e)
        {
            TextBox tb = TargetTextBox;
            if (tb != null)
            {
                int lastSel = tb.SelectionStart;
                string insertText = (sender as MenuItem).Tag.ToString();
                tb.Text = tb.Text.Insert(lastSel, insertText);
                tb.SelectionStart = lastSel + insertText.Length;
                tb.Focus();
            }
        }
    }
}
