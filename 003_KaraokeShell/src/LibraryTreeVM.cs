/*
 * View model for the library tree's appearance settings and theme menus. The constructor builds
 * the accent and base-theme menu lists from MahApps.Metro's ThemeManager and the sorted system
 * fonts. LoadConfigurations reads font, text size, icon size and last library from App.config, and
 * SaveConfigurations writes them back. The four settings use BindableClass storage, so each
 * assignment notifies bindings.
 */
using MahApps.Metro;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace KaraokeShell
{
    public class LibraryTreeVM:BindableClass
    {
        public List<AccentColorMenuData> AccentColors { get; set; }
        public List<AppThemeMenuData> AppThemes { get; set; }

        public List<FontFamily> TreeFontFamilies { get; set; }

        public double TreeImageSize
        {
            get { return Get<double>(); }
            set { Set(value); }
        }
        public double TreeTextSize
        {
            get { return Get<double>(); }
            set { Set(value); }
        }
        public FontFamily TreeFontFamily
        {
            get { return Get<FontFamily>(); }
            set { Set(value); }
        }
        public int SelectedLibrary
        {
            get { return Get<int>(); }
            set { Set(value); }
        }

        public LibraryTreeVM()
        {
            // AccentColorBrush is read with as, so an accent lacking that resource gets a null
            // ColorBrush.
            AccentColors = ThemeManager.Accents
                                    .Select(a => new AccentColorMenuData() { Name = a.Name, ColorBrush = a.Resources["AccentColorBrush"] as Brush })
                                    .ToList();

            // Each base theme shows its black brush as the border and its white brush as the fill
            // of the menu swatch.
            AppThemes = ThemeManager.AppThemes
                                 .Select(a => new AppThemeMenuData() { Name = a.Name, BorderColorBrush = a.Resources["BlackColorBrush"] as Brush, ColorBrush = a.Resources["WhiteColorBrush"] as Brush })
                                 .ToList();

            // Sorted by Source, the family name string, so the font list is alphabetical.
            TreeFontFamilies = Fonts.SystemFontFamilies.OrderBy(f => f.Source).ToList();
        }

        public void LoadConfigurations()
        {
            string fontFamily = App.config.GetConfig("//LibraryEditor/FontFamily", "");

            if (!string.IsNullOrEmpty(fontFamily))
            {
                TreeFontFamily = new FontFamily(fontFamily);
            }
            else
            {
                TreeFontFamily = new FontFamily("Segoe UI");
            }
            TreeTextSize = App.config.GetConfigInt("//LibraryEditor/FontSize");
            // A value of 0 is treated as unset and replaced by a default: 14 for text and 24 for
            // icons.
            if (TreeTextSize == 0)
            {
                TreeTextSize = 14;
            }
            TreeImageSize = App.config.GetConfigInt("//LibraryEditor/IconSize");
            if (TreeImageSize == 0)
            {
                TreeImageSize = 24;
            }
            SelectedLibrary = App.config.GetConfigInt("//LibraryEditor/LastLibrary");
        }
        public void SaveConfigurations()
        {
            // Needs TreeFontFamily to be non-null, so LoadConfigurations must have run first.
            App.config.SetConfig("//LibraryEditor/FontFamily", TreeFontFamily.ToString(), true);
            App.config.SetConfig("//LibraryEditor/FontSize", TreeTextSize.ToString(), true);
            App.config.SetConfig("//LibraryEditor/IconSize", TreeImageSize.ToString(), true);
            App.config.SetConfig("//LibraryEditor/LastLibrary", SelectedLibrary.ToString(), true);
        }
    }
}
