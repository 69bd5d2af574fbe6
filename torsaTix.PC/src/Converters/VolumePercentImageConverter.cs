/*
 * Maps a volume percentage, passed as a boxed double, to a drum level image path in steps of ten.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace torsaTix.PC.Converters
{
    public class VolumePercentImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The cast truncates toward zero, so 47.5 gives 4 and "drum4.png", and 100 gives
            // "drum10.png".
            int image = (int)((double)value / 10);
            return $"../Resource/level/drum{image}.png";

        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
