/*
 * Colours a numeric difference green when it equals zero and red otherwise, and null counts as 0.
 * Parsing is culture-invariant, so a string "0.00" shows green and a non-numeric string throws.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace MelnoBex.Converters
{
    public class ColorDiferenciaExtractoConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return System.Convert.ToDecimal(value ?? 0, CultureInfo.InvariantCulture) == 0 ? Color.Green : Color.Red;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
