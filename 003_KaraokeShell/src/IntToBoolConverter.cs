using System;
using System.Globalization;
using System.Windows.Data;

namespace KaraokeShell
{
    /// <summary>
    /// Shows a 0/1 int property, such as PlayerVM.StartMaximized, in a CheckBox. Any value above 0
    /// is checked, as MediaHandler reads it; a checked box is written back as 1, any other as 0.
    /// </summary>
    public class IntToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value is int) && ((int)value > 0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ((value is bool) && (bool)value) ? 1 : 0;
        }
    }
}
