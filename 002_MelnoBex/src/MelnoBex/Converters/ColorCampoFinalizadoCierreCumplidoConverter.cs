/*
 * Binding converter for a finished flag: only a boxed true gives Color.Green, while false, null or
 * any non-bool gives Color.Orange. ConvertBack throws, so use it only in one-way bindings.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace MelnoBex.Converters
{
    public class ColorCampoFinalizadoCierreCumplidoConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool finalizado && finalizado ? Color.Green : Color.Orange;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
