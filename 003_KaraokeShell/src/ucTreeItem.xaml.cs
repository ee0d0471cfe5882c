/*
 * WPF user control code-behind whose constructor just builds the control from its paired XAML
 * markup.
 */
using System.Windows.Controls;

namespace KaraokeShell
{
    public partial class ucTreeItem : UserControl
    {
        public ucTreeItem()
        {
            InitializeComponent();
        }
    }
}
