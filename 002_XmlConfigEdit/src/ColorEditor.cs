using System.Windows.Controls;

namespace XmlConfigEdit
{
    /// <summary>
    /// Interaction logic for ColorEditor.xaml
    /// </summary>
    public partial class ColorEditor : BaseEditor
    {
        /// <summary>
        /// Hides the base Text; callers holding a BaseEditor reference reach the base member, not
        /// this one. With no colour selected it reads "".
        /// </summary>
        new public string Text
        {
            get { return System.Convert.ToString(colorBox.SelectedValue); }
            set { colorBox.SelectedValue = value; }
        }

        public override void ResetToDefault(string value)
        {
            Text = value;
        }

        public ColorEditor()
        {
            InitializeComponent();
            // set control to monitor key pressed event 
            editorControl = colorBox;
            // The items are the names of the WPF named colours, e.g. "Red".
            foreach (var color in typeof(System.Windows.Media.Colors).GetProperties())
                colorBox.Items.Add(color.Name);
        }

        private void colorBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Guards against a cleared selection, which would otherwise throw on ToString.
            if (colorBox.SelectedValue != null)
            {
                DataChanged(e, colorBox.SelectedValue.ToString() );
            }
        }
    }
}
