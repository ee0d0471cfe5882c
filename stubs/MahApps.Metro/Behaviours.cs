// Stand-in for MahApps.Metro (not served by any registry here): the glow a borderless window
// gets, as a plain WPF drop shadow in the accent colour.
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace MahApps.Metro.Behaviours
{
    public class GlowWindowBehavior
    {
        public void Attach(Window window)
        {
            var content = window.Content as UIElement;
            if (content == null)
                return;
            var brush = window.TryFindResource("AccentColorBrush") as SolidColorBrush;
            content.Effect = new DropShadowEffect
            {
                Color = brush != null ? brush.Color : Colors.Black,
                BlurRadius = 10,
                ShadowDepth = 0
            };
        }
    }
}
