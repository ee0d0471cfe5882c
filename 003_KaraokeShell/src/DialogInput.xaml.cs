/*
 * A modal one-line text prompt. The static Show builds it with a title, prompt and starting text,
 * and writes the edited text back through the ref argument only when the user confirms.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace KaraokeShell
{
    /// <summary>
    /// Interaction logic for DialogInput.xaml
    /// </summary>
    public partial class DialogInput : Window
    {
        public DialogInput(string title, string prompt, string defValue)
        {
            InitializeComponent();

            this.Title = title;
            lblPrompt.Content = prompt;
            txtInput.Text = defValue;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// On cancel or close, defValue keeps its value and the method returns false.
        /// </summary>
        public static Boolean Show(string title, string prompt, ref string defValue)
        {
            DialogInput dlg = new DialogInput(title, prompt, defValue);
            
            if (dlg.ShowDialog() == true)
            {
                defValue = dlg.txtInput.Text;
                return true;
            }

            return false;
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void txtInput_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter confirms like the OK button. The null event args are never read by
            // btnOk_Click.
            if (e.Key == Key.Return)
            {
                btnOk_Click(sender, null);
                return;
            }
            // let other handle input
            e.Handled = false;
        }

        /// <summary>
        /// Focus is set on every activation so the user can type at once.
        /// </summary>
        private void Window_Activated_1(object sender, EventArgs e)
        {
            txtInput.Focus();
        }
    }

}
