/*
 * MvvmCross binding converter that turns an MldpStatus into display text through the ToText
 * extension. Only the Convert direction is overridden.
 */
using System.Globalization;
using MvvmCross.Converters;
using torsaTix.Model;
using torsaTix.Mldp;
using MvvmCross;

namespace torsaTix.Shared.Converters
{
    public class MldpStatusString : MvxValueConverter<MldpStatus, string>
    {
        public MldpStatusString() { }

        protected override string Convert(MldpStatus value, System.Type targetType, object parameter, CultureInfo culture)
        {
            return value.ToText();
        }
    }
}
