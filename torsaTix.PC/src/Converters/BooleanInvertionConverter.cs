/*
 * WPF converter that negates a bool in both directions, so ConvertBack undoes Convert; a null or
 * non-bool value fails the unboxing cast and throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace torsaTix.PC.Converters
{
    [ValueConversion(typeof(bool), typeof(bool))]
    public class BooleanInvertionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(bool)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(bool)value;
        }
    }
}
