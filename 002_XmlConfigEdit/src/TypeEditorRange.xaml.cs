/*
 * Edits the "Min" and "Max" attributes of the base editor's node. Both are loaded as text. IsValid
 * requires them to parse as 64-bit integers with Min strictly below Max, and Save writes the text
 * as typed.
 */
using System.Windows.Controls;
using System;

namespace XmlConfigEdit
{
    /// <summary>
    /// Interaction logic for TypeEditorRange.xaml
    /// </summary>
    public partial class TypeEditorRange : TypeEditorBase
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public TypeEditorRange(BaseEditor editor)
            : base(editor)
        {
            InitializeComponent();

            this.txtMin.Text = Utils.GetAttribute(this.baseEditor.xmlNode, "Min");
            this.txtMax.Text = Utils.GetAttribute(this.baseEditor.xmlNode, "Max");
        }

        #region Base Overrides

        /// <summary>
        /// Validates data values
        /// </summary>
        /// <returns></returns>
        override public bool IsValid()
        {
            bool ret = false;

            // Empty, non-numeric or out-of-range text makes Convert.ToInt64 throw, and the catch
            // turns that into an error message and a false result.
            try
            {
                // Check min/max values - min must be less than max
                long min = Convert.ToInt64(this.txtMin.Text);
                long max = Convert.ToInt64(this.txtMax.Text);

                // Min 5 with Max 10 passes, but Min 5 with Max 5 fails because equal bounds are
                // rejected.
                if (min < max)
                    ret = true;
                else
                    errorMsg = "Minimum value must be less then Max value!";
            }
            catch (Exception ex)
            {
                errorMsg = string.Format("Exception : {0}", ex.Message);
            }

            return ret;
        }

        /// <summary>
        /// Save data
        /// </summary>
        public override void Save()
        {
            // The raw text is stored, so "007" stays "007" rather than becoming 7.
            Utils.SetAttribute(this.baseEditor.xmlNode, "Min", this.txtMin.Text);
            Utils.SetAttribute(this.baseEditor.xmlNode, "Max", this.txtMax.Text);
        }

        #endregion
    }
}
