/*
 * WPF value converter that shows a SimpleWifi access point by its name; a null value yields null,
 * any other type fails the cast, and converting back is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using SimpleWifi;

namespace torsaTix.PC.Converters
{
    public class AccessPointNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ((AccessPoint)value)?.Name.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
