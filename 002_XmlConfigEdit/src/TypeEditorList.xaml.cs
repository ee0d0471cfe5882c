/*
 * Edits the "Delimiter" attribute of the base editor's node. It is loaded into one text box and
 * must not be blank, and Save writes the text back unchanged.
 */
using System.Windows;
using System.Windows.Controls;

namespace XmlConfigEdit
{
    /// <summary>
    /// Interaction logic for TypeEditorList.xaml
    /// </summary>
    public partial class TypeEditorList : TypeEditorBase
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public TypeEditorList(BaseEditor editor)
            : base(editor)
        {
            InitializeComponent();

            txtDelimiter.Text = Utils.GetAttribute(this.baseEditor.xmlNode, "Delimiter");
            // A missing or blank attribute falls back to a comma, so a node without one starts
            // with "," shown.
            if (string.IsNullOrWhiteSpace(txtDelimiter.Text))
                txtDelimiter.Text = ",";
        }

        #region Base overrrides

        /// <summary>
        /// Validates data values
        /// </summary>
        /// <returns></returns>
        override public bool IsValid()
        {
            bool ret = true;
            // A delimiter made only of spaces is rejected too, because IsNullOrWhiteSpace treats
            // it as blank.
            if (string.IsNullOrWhiteSpace(txtDelimiter.Text))
            {
                errorMsg = "Delimiter can not be empty!";
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// Save data
        /// </summary>
        public override void Save()
        {
            Utils.SetAttribute(this.baseEditor.xmlNode, "Delimiter", txtDelimiter.Text);
        }

        #endregion
    }
}
