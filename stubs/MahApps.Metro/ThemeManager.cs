// Stand-in for MahApps.Metro (not served by any registry here): accents and base themes as
// resource dictionaries of brushes, applied to the application's resources.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace MahApps.Metro
{
    public class Accent
    {
        public string Name { get; set; }
        public ResourceDictionary Resources { get; set; }
    }

    public class AppTheme
    {
        public string Name { get; set; }
        public ResourceDictionary Resources { get; set; }
    }

    public static class ThemeManager
    {
        private static readonly string[] accentColors =
        {
            "Red:#E51400", "Green:#60A917", "Blue:#1BA1E2", "Purple:#6459DF", "Orange:#FA6800",
            "Lime:#A4C400", "Emerald:#008A00", "Teal:#00ABA9", "Cyan:#1BA1E2", "Cobalt:#0050EF",
            "Indigo:#6A00FF", "Violet:#AA00FF", "Pink:#F472D0", "Magenta:#D80073", "Crimson:#A20025",
            "Amber:#F0A30A", "Yellow:#E3C800", "Brown:#825A2C", "Olive:#6D8764", "Steel:#647687",
            "Mauve:#76608A", "Taupe:#87794E", "Sienna:#A0522D"
        };

        public static readonly IEnumerable<Accent> Accents = accentColors
            .Select(a => a.Split(':'))
            .Select(a => new Accent { Name = a[0], Resources = Brushes("AccentColorBrush", a[1]) })
            .ToList();

        public static readonly IEnumerable<AppTheme> AppThemes = new List<AppTheme>
        {
            new AppTheme { Name = "BaseLight", Resources = Brushes("WhiteColorBrush", "#FFFFFF", "BlackColorBrush", "#000000") },
            new AppTheme { Name = "BaseDark", Resources = Brushes("WhiteColorBrush", "#252525", "BlackColorBrush", "#FFFFFF") }
        };

        private static Tuple<AppTheme, Accent> current = Tuple.Create(AppThemes.First(), GetAccent("Blue"));

        private static ResourceDictionary Brushes(params string[] keysAndColors)
        {
            var resources = new ResourceDictionary();
            for (int i = 0; i < keysAndColors.Length; i += 2)
            {
                var brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(keysAndColors[i + 1]));
                brush.Freeze();
                resources[keysAndColors[i]] = brush;
            }
            return resources;
        }

        public static Accent GetAccent(string accentName)
        {
            return Accents.FirstOrDefault(a => string.Equals(a.Name, accentName, StringComparison.OrdinalIgnoreCase));
        }

        public static AppTheme GetAppTheme(string appThemeName)
        {
            return AppThemes.FirstOrDefault(t => string.Equals(t.Name, appThemeName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The theme (Item1) and accent (Item2) last applied to the application.</summary>
        public static Tuple<AppTheme, Accent> DetectAppStyle(Application app)
        {
            // Ignores app and returns the style last passed to ChangeAppStyle, whereas
            // MahApps.Metro reads the style from the application's resources.
            return current;
        }

        /// <summary>
        /// Puts the accent's and the theme's brushes into the application's resources, where
        /// DynamicResource references pick them up.
        /// </summary>
        public static void ChangeAppStyle(Application app, Accent newAccent, AppTheme newTheme)
        {
            if (newAccent == null)
                throw new ArgumentNullException("newAccent");
            if (newTheme == null)
                throw new ArgumentNullException("newTheme");
            // Copies each brush into app.Resources directly, whereas MahApps.Metro swaps merged
            // dictionaries.
            foreach (var resources in new[] { newAccent.Resources, newTheme.Resources })
                foreach (var key in resources.Keys)
                    app.Resources[key] = resources[key];
            current = Tuple.Create(newTheme, newAccent);
        }

        /// <summary>A brush of the current style by its key, or null.</summary>
        public static object GetResourceFromAppStyle(Window window, string key)
        {
            if (current.Item2.Resources.Contains(key))
                return current.Item2.Resources[key];
            return current.Item1.Resources.Contains(key) ? current.Item1.Resources[key] : null;
        }
    }
}
