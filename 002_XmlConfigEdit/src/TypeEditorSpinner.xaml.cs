using System;
using System.Windows.Controls;

namespace XmlConfigEdit
{
    /// <summary>
    /// Interaction logic for TypeEditorSpinner.xaml
    /// </summary>
    public partial class TypeEditorSpinner : TypeEditorBase
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public TypeEditorSpinner(BaseEditor editor)
            : base(editor)
        {
            InitializeComponent();

            // A missing Min or Max gives empty text, which fails validation.
            this.txtMin.Text = Utils.GetAttribute(this.baseEditor.xmlNode, "Min");
            this.txtMax.Text = Utils.GetAttribute(this.baseEditor.xmlNode, "Max");
            this.txtStep.Text = Utils.GetAttribute(this.baseEditor.xmlNode, "Step");
        }

        #region Base overrides

        /// <summary>
        /// Validates data values
        /// </summary>
        /// <returns></returns>
        override public bool IsValid()
        {
            // Any exception below leaves this false.
            bool ret = false;

            try
            {
                // Check min/max values - min must be less than max
                long min = Convert.ToInt64(this.txtMin.Text);
                // Parsing throws on empty, non-numeric or out-of-range text. The catch turns that
                // into the error message.
                long max = Convert.ToInt64(this.txtMax.Text);

                // Min must be strictly smaller, e.g. 3 and 3 fail.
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
            // Text is written as entered, not the parsed numbers.
            Utils.SetAttribute(this.baseEditor.xmlNode, "Min", this.txtMin.Text);
            Utils.SetAttribute(this.baseEditor.xmlNode, "Max", this.txtMax.Text);
            Utils.SetAttribute(this.baseEditor.xmlNode, "Step", this.txtStep.Text);
        }
        #endregion
    }
}
