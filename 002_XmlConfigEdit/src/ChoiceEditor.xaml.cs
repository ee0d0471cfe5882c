using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace XmlConfigEdit
{
	/// <summary>
	/// Interaction logic for ChoiceEditor.xaml
	/// </summary>
    public partial class ChoiceEditor : BaseEditor
    {

		/// <summary>
		/// Text
		/// </summary>
        public string Text
        {
            get
            {
                return choiceBox.Text;
            }
            set
            {
                choiceBox.Text = value;
            }
        }

		/// <summary>
		/// Choices
		/// </summary>
        public string Choices
        {
            get
            {
                return string.Join(",", choiceBox.Items.Cast<string>());
            }
            set
            {
                // Each comma-separated part is trimmed and appended to the existing items, so
                // setting Choices twice adds the items again. An empty string adds one empty item.
                string[] choices = value.Split(',');
                if(choices.Length > 0)
                    for (int i = 0; i < choices.Length; i++)
                        choiceBox.Items.Add(choices[i].Trim());
            }
        }

		/// <summary>
		/// Constructor
		/// </summary>
        public ChoiceEditor()
            : base()
        {
            // Init
            InitializeComponent();
            this.editorControl = this;
        }

		/// <summary>
		/// Select change handler
		/// </summary>
        private void choiceBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // SelectedValue is the selected item itself, here a string, and it becomes the new
            // value. A cleared selection gives null and is skipped.
            if (this.choiceBox.SelectedValue != null)
            {
                DataChanged(e, this.choiceBox.SelectedValue.ToString());
            }
        }

        /// <summary>
        /// Reset To Default Value
        /// </summary>
        /// <param name="value"></param>
        public override void ResetToDefault(string value)
        {
            // Reset sets the combo box text rather than picking an item by index.
            this.Text = value;
        }
    }
}
