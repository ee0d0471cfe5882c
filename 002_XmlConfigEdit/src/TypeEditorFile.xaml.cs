/*
 * Edits the semicolon-separated "Types" attribute of the base editor's node, shown one entry per
 * line. Save joins the lines with semicolons and writes them back, and IsValid accepts any
 * content.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace XmlConfigEdit
{
    /// <summary>
    /// Interaction logic for TypeEditorFile.xaml
    /// </summary>
    public partial class TypeEditorFile : TypeEditorBase
    {
        private string fileTypes = string.Empty;
        
        /// <summary>
        /// Constructor
        /// </summary>
        public TypeEditorFile(BaseEditor editor)
            : base(editor)
        {
            InitializeComponent();

            fileTypes = Utils.GetAttribute(this.baseEditor.xmlNode, "Types");
            // A missing attribute reads as an empty string, which leaves the box blank.
            this.txtTypes.Text = fileTypes.Replace(";", "\r\n");
        }

        #region Base Overrides


        /// <summary>
        /// Validates data values
        /// </summary>
        /// <returns></returns>
        override public bool IsValid()
        {
            return true;
        }

        /// <summary>
        /// Save data
        /// </summary>
        public override void Save()
        {
            // The lines "*.txt" and "*.log" are saved as "*.txt;*.log".
            fileTypes = this.txtTypes.Text.Replace("\r\n", ";");
            Utils.SetAttribute(this.baseEditor.xmlNode, "Types", fileTypes);
        }

        #endregion
    }
}
