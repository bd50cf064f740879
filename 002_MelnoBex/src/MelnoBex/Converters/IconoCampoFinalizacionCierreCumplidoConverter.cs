using System;
using System.Globalization;
using MelnoBex.Resources.Fonts;
using Xamarin.Forms;

namespace MelnoBex.Converters
{
    public class IconoCampoFinalizacionCierreCumplidoConverter : IValueConverter
    {
        /// <summary>
        /// A null or non-bool value falls back to the pending icon.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // check-circle si el documento está finalizado, clock-outline si sigue pendiente
            return value is bool finalizado && finalizado ? "\U000F0133" : MaterialDesignIcons.ClockOutline;
        }

        /// <summary>
        /// The icon is display-only, so bindings that use this converter must be one-way.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
