// Stand-in for MahApps.Metro (not served by any registry here): the window and controls that
// 002_XmlConfigEdit and 003_KaraokeShell use, done in plain WPF.
using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]
[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls.Dialogs")]

namespace MahApps.Metro.Controls
{
    /// <summary>
    /// A Window whose content is laid in a grid with a dimming overlay and the window's flyouts
    /// above it.
    /// </summary>
    public class MetroWindow : Window
    {
        public static readonly DependencyProperty ShowTitleBarProperty = DependencyProperty.Register(
            "ShowTitleBar", typeof(bool), typeof(MetroWindow), new PropertyMetadata(true, (d, e) => ((MetroWindow)d).ApplyChrome()));
        public static readonly DependencyProperty ShowCloseButtonProperty = DependencyProperty.Register(
            "ShowCloseButton", typeof(bool), typeof(MetroWindow), new PropertyMetadata(true, (d, e) => ((MetroWindow)d).ApplyChrome()));
        public static readonly DependencyProperty WindowTransitionsEnabledProperty = DependencyProperty.Register(
            "WindowTransitionsEnabled", typeof(bool), typeof(MetroWindow), new PropertyMetadata(true));
        public static readonly DependencyProperty GlowBrushProperty = DependencyProperty.Register(
            "GlowBrush", typeof(Brush), typeof(MetroWindow), new PropertyMetadata(null, (d, e) => ((MetroWindow)d).ApplyChrome()));
        public static readonly DependencyProperty FlyoutsProperty = DependencyProperty.Register(
            "Flyouts", typeof(FlyoutsControl), typeof(MetroWindow), new PropertyMetadata(null));

        private Grid layers;
        private readonly Rectangle overlay = new Rectangle { Fill = Brushes.Black, Opacity = 0.5, Visibility = Visibility.Collapsed };

        public bool ShowTitleBar
        {
            get { return (bool)GetValue(ShowTitleBarProperty); }
            set { SetValue(ShowTitleBarProperty, value); }
        }

        public bool ShowCloseButton
        {
            get { return (bool)GetValue(ShowCloseButtonProperty); }
            set { SetValue(ShowCloseButtonProperty, value); }
        }

        public bool WindowTransitionsEnabled
        {
            get { return (bool)GetValue(WindowTransitionsEnabledProperty); }
            set { SetValue(WindowTransitionsEnabledProperty, value); }
        }

        public Brush GlowBrush
        {
            get { return (Brush)GetValue(GlowBrushProperty); }
            set { SetValue(GlowBrushProperty, value); }
        }

        public FlyoutsControl Flyouts
        {
            get { return (FlyoutsControl)GetValue(FlyoutsProperty); }
            set { SetValue(FlyoutsProperty, value); }
        }

        public MetroWindow()
        {
            // Background and text take the current theme's brushes, following later theme changes.
            // Until a style is applied, the default one is put into the application's resources.
            var app = Application.Current;
            if (app != null && !app.Resources.Contains("WhiteColorBrush"))
            {
                var style = ThemeManager.DetectAppStyle(app);
                ThemeManager.ChangeAppStyle(app, style.Item2, style.Item1);
            }
            SetResourceReference(BackgroundProperty, "WhiteColorBrush");
            SetResourceReference(ForegroundProperty, "BlackColorBrush");
            // Labels, check boxes and radio buttons take the text colour of the control they are in
            // (the window's on its own background) instead of the system's black.
            foreach (Type type in new[] { typeof(Label), typeof(CheckBox), typeof(RadioButton) })
            {
                var textStyle = new Style(type);
                textStyle.Setters.Add(new Setter(ForegroundProperty, new System.Windows.Data.Binding("Foreground") { RelativeSource = new System.Windows.Data.RelativeSource(System.Windows.Data.RelativeSourceMode.FindAncestor, typeof(Control), 1) }));
                Resources[type] = textStyle;
            }
            Loaded += (s, e) =>
            {
                if (WindowTransitionsEnabled && layers != null)
                    layers.Children[0].BeginAnimation(OpacityProperty, new DoubleAnimation(0, 1, TimeSpan.FromMilliseconds(250)));
            };
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            EnsureLayers();
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            ApplyChrome();
        }

        /// <summary>Dims the window's content.</summary>
        public Task ShowOverlayAsync()
        {
            EnsureLayers();
            overlay.Visibility = Visibility.Visible;
            return Task.FromResult(0);
        }

        /// <summary>Takes the dimming away again.</summary>
        public Task HideOverlayAsync()
        {
            overlay.Visibility = Visibility.Collapsed;
            return Task.FromResult(0);
        }

        private void EnsureLayers()
        {
            if (layers != null)
                return;
            var content = Content as UIElement ?? new ContentPresenter { Content = Content };
            Content = null;
            layers = new Grid();
            layers.Children.Add(content);
            layers.Children.Add(overlay);
            if (Flyouts != null)
                layers.Children.Add(Flyouts);
            Content = layers;
        }

        private const int GWL_STYLE = -16;
        private const int WS_SYSMENU = 0x80000;

        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        private void ApplyChrome()
        {
            if (!ShowTitleBar)
                WindowStyle = WindowStyle.None;
            if (GlowBrush != null)
            {
                BorderBrush = GlowBrush;
                if (BorderThickness == new Thickness(0))
                    BorderThickness = new Thickness(1);
            }
            var handle = new WindowInteropHelper(this).Handle;
            if (handle != IntPtr.Zero && !ShowCloseButton)
                SetWindowLong(handle, GWL_STYLE, GetWindowLong(handle, GWL_STYLE) & ~WS_SYSMENU);
        }
    }

    public enum Position
    {
        Left,
        Right,
        Top,
        Bottom
    }

    /// <summary>
    /// A panel that slides over the window from one side: a header above its content, shown
    /// while IsOpen.
    /// </summary>
    public class Flyout : HeaderedContentControl
    {
        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register(
            "IsOpen", typeof(bool), typeof(Flyout), new PropertyMetadata(false, (d, e) => ((Flyout)d).ApplyPosition()));
        public static readonly DependencyProperty PositionProperty = DependencyProperty.Register(
            "Position", typeof(Position), typeof(Flyout), new PropertyMetadata(Position.Left, (d, e) => ((Flyout)d).ApplyPosition()));

        public bool IsOpen
        {
            get { return (bool)GetValue(IsOpenProperty); }
            set { SetValue(IsOpenProperty, value); }
        }

        public Position Position
        {
            get { return (Position)GetValue(PositionProperty); }
            set { SetValue(PositionProperty, value); }
        }

        public Flyout()
        {
            Template = (ControlTemplate)XamlReader.Parse(
                "<ControlTemplate TargetType='HeaderedContentControl' xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'>" +
                "<Border Background='{TemplateBinding Background}' BorderBrush='Gray' BorderThickness='1'>" +
                "<DockPanel><ContentPresenter DockPanel.Dock='Top' ContentSource='Header' Margin='10' TextElement.FontSize='20' />" +
                "<ContentPresenter Margin='10' /></DockPanel></Border></ControlTemplate>");
            Background = SystemColors.WindowBrush;
            // Keeps the system text colour on this light panel, whatever the window's theme.
            Foreground = SystemColors.ControlTextBrush;
            ApplyPosition();
        }

        private void ApplyPosition()
        {
            Visibility = IsOpen ? Visibility.Visible : Visibility.Collapsed;
            bool horizontal = Position == Position.Left || Position == Position.Right;
            HorizontalAlignment = !horizontal ? HorizontalAlignment.Stretch : Position == Position.Left ? HorizontalAlignment.Left : HorizontalAlignment.Right;
            VerticalAlignment = horizontal ? VerticalAlignment.Stretch : Position == Position.Top ? VerticalAlignment.Top : VerticalAlignment.Bottom;
        }
    }

    /// <summary>Holds a window's flyouts, laid over each other.</summary>
    public class FlyoutsControl : ItemsControl
    {
        public FlyoutsControl()
        {
            ItemsPanel = new ItemsPanelTemplate(new FrameworkElementFactory(typeof(Grid)));
        }
    }

    /// <summary>A busy indicator that runs while IsActive.</summary>
    public class ProgressRing : ProgressBar
    {
        public static readonly DependencyProperty IsActiveProperty = DependencyProperty.Register(
            "IsActive", typeof(bool), typeof(ProgressRing), new PropertyMetadata(true, (d, e) => ((ProgressRing)d).ApplyActive()));

        public bool IsActive
        {
            get { return (bool)GetValue(IsActiveProperty); }
            set { SetValue(IsActiveProperty, value); }
        }

        public ProgressRing()
        {
            ApplyActive();
        }

        private void ApplyActive()
        {
            IsIndeterminate = IsActive;
            Visibility = IsActive ? Visibility.Visible : Visibility.Hidden;
        }
    }

    public class MetroTabControl : TabControl
    {
    }
}
