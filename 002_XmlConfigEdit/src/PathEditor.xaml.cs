/*
 * Text-box editor for a folder path, with a browse button that opens a Windows Forms folder dialog
 * starting at the current text. Choosing OK writes the folder into the text box, which raises
 * TextChanged and so reports the change through DataChanged. Cancelling leaves the text untouched.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using System.Windows.Forms;

namespace XmlConfigEdit
{
    /// <summary>
    /// Interaction logic for PathEditor.xaml
    /// </summary>
    public partial class PathEditor : BaseEditor
    {
        
        public string Text {
            get{return textBox.Text;}
            set{textBox.Text = value;}
        }

        public PathEditor()
        {
            InitializeComponent();
     
            editorControl = textBox;
        }

        private void btnPath_Click(object sender, RoutedEventArgs e)
        {

            FolderBrowserDialog openDlg = new FolderBrowserDialog();
            openDlg.ShowNewFolderButton = true ;
        
            openDlg.SelectedPath = textBox.Text;

            var retVal = openDlg.ShowDialog();
            if (retVal != System.Windows.Forms.DialogResult.OK)
            {
                return;
            }
            textBox.Text = openDlg.SelectedPath;  
        }

        private void textBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            DataChanged(e, textBox.Text);
        }

        /// <summary>
        /// Setting Text raises TextChanged as well, so a reset is reported through DataChanged just
        /// like an edit.
        /// </summary>
        public override void ResetToDefault(string value)
        {
            this.Text = value;            
        }
    }
}
