/*
 * Lets the user edit the comma-separated "Choices" attribute of the node held by the base editor,
 * shown as one choice per line. The constructor loads it, IsValid checks that something remains,
 * and Save writes the lines back joined by commas.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace XmlConfigEdit
{
    /// <summary>
    /// Interaction logic for TypeEditorChoice.xaml
    /// </summary>
    public partial class TypeEditorChoice : TypeEditorBase
    {
        private string choices = string.Empty;

        public TypeEditorChoice(BaseEditor editor) : base(editor)
        {
            InitializeComponent();

            choices = Utils.GetAttribute(this.baseEditor.xmlNode, "Choices");
            // A stored "Red,Green" shows as two lines, Red and Green.
            this.txtChoices.Text = choices.Replace(",", "\r\n");
        }

        #region Base overrides

        /// <summary>
        /// Validates data values
        /// </summary>
        /// <returns></returns>
        override public bool IsValid()
        {
            // Line breaks are dropped before the check, so a box holding only empty lines counts
            // as empty.
            var txtData = this.txtChoices.Text.Replace("\r\n", "");
            txtData = txtData.Trim();
            if (string.IsNullOrWhiteSpace(txtData))
            {
                errorMsg = "The choises are empty!";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Save data
        /// </summary>
        public override void Save()
        {
            // Set/Update choices attribute
            choices = this.txtChoices.Text.Replace("\r\n", ",");
            Utils.SetAttribute(this.baseEditor.xmlNode, "Choices", choices);
        }

        #endregion
    }
}
