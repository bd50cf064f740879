/*
 * Negates a boolean in both directions. True gives false, while false, null or a non-bool give
 * true, so ConvertBack mirrors Convert.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace MelnoBex.Converters
{
    public class InvertirBooleanoConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool valor && valor);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool valor && valor);
        }
    }
}
