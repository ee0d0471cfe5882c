using System.Windows.Controls;
using System.Windows;

namespace XmlConfigEdit
{
	/// <summary>
	/// Check Editor Control
	/// </summary>
    public partial class CheckEditor : BaseEditor
    {
        public bool isChecked
        {
            get
            {
                // IsChecked is a nullable bool, so an indeterminate state reads as false.
                return (cbCheckBox.IsChecked == true);
            }
            set
            {
                cbCheckBox.IsChecked = value;
            }
        }

		/// <summary>
		/// Constructor
		/// </summary>
        public CheckEditor()
            : base()
        {
            // Init
            InitializeComponent();
            this.editorControl = this;
        }

        /// <summary>
        /// Reset To Default Value
        /// </summary>
        /// <param name="value"></param>
        public override void ResetToDefault(string value)
        {
            // Only "1", after trimming, checks the box. Anything else unchecks it. Changing
            // IsChecked raises Checked or Unchecked, so a reset also reaches DataChanged.
            this.cbCheckBox.IsChecked = (value.Trim() == "1");
        }

        /// <summary>
        /// Check Box change handler
        /// </summary>
        private void cbCheckBox_CheckChanged(object sender, RoutedEventArgs e)
        {
             // Stored as "1" or "0", the same form ResetToDefault reads.
             DataChanged(e,  ( cbCheckBox.IsChecked == true ) ? "1" : "0");
        }
    }
}
