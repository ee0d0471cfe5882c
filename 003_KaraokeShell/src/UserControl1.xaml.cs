/*
 * WPF user control code-behind; its constructor only loads the paired XAML layout.
 */
using System.Windows.Controls;

namespace KaraokeShell
{
    public partial class UserControl1 : UserControl
    {
        public UserControl1()
        {
            InitializeComponent();
        }
    }
}
