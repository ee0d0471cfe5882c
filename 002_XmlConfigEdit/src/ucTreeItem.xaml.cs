using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Xml;

namespace XmlConfigEdit
{
    /// <summary>
    /// Interaction logic for ucTreeItem.xaml
    /// </summary>
    public partial class ucTreeItem : UserControl
    {
        #region Variables

        /// <summary>
        /// Xml node
        /// </summary>
        public XmlNode xmlNode;
        /// <summary>
        /// path
        /// </summary>
        public string nodePath = string.Empty;
        /// <summary>
        /// Panel
        /// </summary>
        public object nodePanel;
        #endregion Variables

        #region Methods

        /// <summary>
        /// Constructor
        /// </summary>
        public ucTreeItem()
        {
            // Until a caller assigns them, xmlNode and nodePanel stay null and nodePath stays
            // empty.
            InitializeComponent();
        }

        #endregion Methods
    }
}
