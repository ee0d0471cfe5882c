using System;
using System.Windows.Controls;
using System.Windows.Input;

namespace XmlConfigEdit
{
    /// <summary>
    /// Interaction logic for RangeEditor.xaml
    /// </summary>
    public partial class RangeEditor : BaseEditor
    {
        #region Range Properties

        // fields controlling range definition
        private long rangeVal;
        private long rangeMin;
        private long rangeMax;

        public long RangeVal
        {
            get { return rangeVal; }
            set
            {
                rangeVal = value;
                // Setting the text also raises TextChanged, which reports the value through
                // DataChanged.
                textBox.Text = rangeVal.ToString();
                // sync slider range
                sliderControl.Value = rangeVal;
            }
        }
        public long RangeMin
        {
            get { return rangeMin; }
            set
            {
                rangeMin = value;
                sliderControl.Minimum = rangeMin;
            }
        }
        public long RangeMax
        {
            get { return rangeMax; }
            set
            {
                rangeMax = value;
                sliderControl.Maximum = rangeMax;
            }
        }

        #endregion // Range Properties

        public RangeEditor()
        {
            InitializeComponent();
            // set control to monitor key pressed event 
            editorControl = textBox;
        }

        private void textBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Text that fails to convert counts as 0, so an empty box reports "0" where 0 is in
            // range. A lone minus or a value out of range is a partial entry (see
            // PreviewTextInput) and is not reported.
            long newVal = Converter<long>(textBox.Text, 0);
            if (textBox.Text == "-" || newVal < rangeMin || newVal > rangeMax) return;
            DataChanged(e, newVal.ToString());
            rangeVal = newVal;
            sliderControl.Value = rangeVal;
        }

        private void sliderControl_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
        {
            // The slider snaps to whole ticks (RangeEditor.xaml), so its value converts as a long.
            DataChanged(e, sliderControl.Value.ToString());
            textBox.Text = sliderControl.Value.ToString();
            rangeVal = (long)sliderControl.Value;
        }

        private void textBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // discard characters that are not a digit or a minus sign if at the beginning
            // The whole text as it will read once this input replaces the selection.
            string newText = textBox.Text.Remove(textBox.SelectionStart, textBox.SelectionLength).Insert(textBox.SelectionStart, e.Text);
            // Allows a minus sign only as the first character of the text.
            for (int ndx = 0; ndx < newText.Length; ndx++)
            {
                // validate character
                if ((newText[ndx] < '0' || newText[ndx] > '9') && ((newText[ndx] != '-') || ndx != 0))
                {
                    { e.Handled = true; return; }
                }
            }

            // A lone "-" is let through where the minimum is negative, for the digits to follow.
            if (newText == "-" && rangeMin < 0) return;

            long newVal = 0;
            try
            {
                // Otherwise a lone "-" fails here and is rejected.
                newVal = Convert.ToInt64(newText);
            }
            catch
            {
                // flag invalid input
                e.Handled = true;
                return;
            }

            // range check the input; a value that more digits can bring into range (2 towards a
            // minimum of 10, -1 towards a maximum of -10) is let through
            if ((newVal < rangeMin && newVal <= 0) || (newVal > rangeMax && newVal >= 0))
            {
                // flag invalid input
                e.Handled = true;
            }
        }

        public override void ResetToDefault(string value)
        {
            // Unparsable defaults fall back to 0.
            RangeVal = Converter<long>(value, 0);
        }

    }
}
