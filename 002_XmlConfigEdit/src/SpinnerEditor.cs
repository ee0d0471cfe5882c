/*
 * Edits a whole number with up and down buttons, keeping it between a minimum and an optional
 * maximum. Both the RangeVal setter and the buttons only write textBox.Text; TextChanged then
 * checks the value and reports it through DataChanged. Text that cannot be kept is put back to the
 * base member newVal. While the base flag inCode is set, text changes are swallowed and nothing is
 * reported.
 */
using System;
using System.Windows;

namespace XmlConfigEdit
{
    /// <summary>
    /// Interaction logic for SpinnerEditor.xaml
    /// </summary>
    public partial class SpinnerEditor : BaseEditor
    {
        #region Spinner Properties

        // fields controlling range definition
        private long rangeVal;
        private long rangeMin;
        private long rangeMax;
        /// <summary>
        /// The amount each button press adds or subtracts; RangeStep turns 0 into 1.
        /// </summary>
        private long rangeStep = 10;
        private bool isInfinite = false;

        public long RangeVal
        {
            get { return rangeVal; }
            set
            {
                // The new value is reported only if TextChanged accepts it.
                rangeVal = value;
                // kick off range checking
                textBox.Text = rangeVal.ToString();
            }
        }
        public long RangeMin
        {
            get { return rangeMin; }
            set
            {
                rangeMin = value;
                textBoxMin.Text = rangeMin.ToString();
            }
        }
        public long RangeMax
        {
            get { return rangeMax; }
            set
            {
                rangeMax = value;
                // A maximum of 0 with a non-negative minimum means no upper bound. The check reads
                // rangeMin at this moment, so RangeMin must be set first. Min 0 and max 0 gives ∞;
                // min -5 and max 0 gives a bound of 0.
                if (rangeMin >= 0 && rangeMax == 0)
                {
                    isInfinite = true;
                    textBoxMax.Text = "∞";
                }
                else
                {
                    isInfinite = false;
                    textBoxMax.Text = rangeMax.ToString();
                }
            }
        }
        public long RangeStep
        {
            get { return rangeStep; }
            set { rangeStep = value;
                // A negative step is kept as given.
                if (rangeStep == 0)
                rangeStep = 1;
            }
        }
        #endregion // Spinner Properties

        public SpinnerEditor()
        {
            InitializeComponent();
            // set control to monitor key pressed event 
            editorControl = textBox;
        }

        private void textBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // Skips the range check and DataChanged while inCode is set.
            if (inCode)
            {
                e.Handled = true;
                return;
            }

            // allow empty string (backspace)
            if (!string.IsNullOrWhiteSpace( textBox.Text))
            {
                long newVal = 0;
                // convert to a long; a lone minus, where the minimum is negative, is kept unreported
                try { newVal = Convert.ToInt64(textBox.Text); }
                catch { if (textBox.Text != "-" || rangeMin >= 0) textBox.Text = this.newVal; e.Handled = true; return; }

                // check range; a value that more digits can bring into range (2 towards a minimum
                // of 10, -1 towards a maximum of -10) is kept unreported while typing
                if (newVal < rangeMin || (!isInfinite && newVal > rangeMax))
                {
                    // With min 10 and max 50, "5" is kept unreported, while "60" is reverted to
                    // newVal.
                    if (!(newVal > 0 && newVal < rangeMin) && !(newVal < 0 && !isInfinite && newVal > rangeMax))
                        textBox.Text = this.newVal;
                    e.Handled = true; return;
                }
            }
            // successfully changed value
            DataChanged(e, textBox.Text);
        }

        public override void ResetToDefault(string value)
        {
            RangeVal = Converter<long>(value, 0);
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            long val = 0;
            try
            {
                // Text that does not parse counts as 0 before the step is added.
                val = Convert.ToInt64(textBox.Text);
            }
            catch (Exception)
            {
                val = 0;
            }
            // With no upper bound the value is never clamped. Otherwise, with max 50 and step 10,
            // 45 becomes 50.
            if (!isInfinite && ((val + rangeStep) > rangeMax))
                val = rangeMax;
            else
                val += rangeStep;

            // The TextChanged handler range-checks and reports this value.
            textBox.Text = val.ToString();
        }

        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            long val = 0;
            try
            {
                val = Convert.ToInt64(textBox.Text);
            }
            catch (Exception)
            {
                val = 0;
            }
            // Clamps to the minimum: with min 0 and step 10, 5 becomes 0.
            if ((val - rangeStep) < rangeMin)
                val = rangeMin;
            else
                val -= rangeStep;

            textBox.Text = val.ToString();
        }

        private void textBox_TextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {

        }
    }
}
