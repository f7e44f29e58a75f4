using System;
using System.Globalization;
using Xamarin.Forms;

namespace GalleDor
{
    /// <summary>
    /// Shows a changed value bold: true gives FontAttributes.Bold, anything else None.
    /// </summary>
    public class ChangedToFontAttributesConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value is bool changed && changed) ? FontAttributes.Bold : FontAttributes.None;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
