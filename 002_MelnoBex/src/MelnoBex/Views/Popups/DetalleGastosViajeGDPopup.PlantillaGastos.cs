/*
 * Builds the item template for the popup's expense list. Each item becomes a ViewCell holding a
 * bordered Frame with three stacked rows: the expense type with Campo1, Campo2 and a fixed green
 * icon; then a dollar sign and the amount; then the creation timestamp. Text comes from bindings
 * on each item's properties, and colors come from application resources through ColorDeRecurso.
 */
namespace MelnoBex.Views.Popups
{
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using Rg.Plugins.Popup.Pages;

    public partial class DetalleGastosViajeGDPopup : PopupPage
    {
        static DataTemplate LoadDataTemplate()
        {
            // The factory runs once per cell the list creates, so every cell gets its own set of
            // controls, and the bindings resolve against that cell's item.
            return new DataTemplate(() =>
            {
                var frame = new Frame
                {
                    Padding = new Thickness(16.0),
                    Margin = new Thickness(10.0)
                };
                // The border color follows the system theme, switching between the light and dark
                // resource colors.
                frame.SetAppThemeColor(Frame.BorderColorProperty, ColorDeRecurso("LightPrimaryColor"), ColorDeRecurso("DarkPrimaryColor"));

                var contenido = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };

                var filaTipoGasto = new StackLayout { Orientation = StackOrientation.Horizontal };

                var tipoGasto = new Label
                {
                    FontSize = 20,
                    TextColor = ColorDeRecurso("FontColorSecondary"),
                    FontFamily = "ProximaNova_Bold"
                };
                tipoGasto.SetBinding(Label.TextProperty, "TipoGasto");
                filaTipoGasto.Children.Add(tipoGasto);

                var campo1 = new Label
                {
                    FontSize = 20,
                    FontFamily = "ProximaNova_Regular"
                };
                campo1.SetBinding(Label.TextProperty, "Campo1");
                filaTipoGasto.Children.Add(campo1);

                var campo2 = new Label
                {
                    FontSize = 20,
                    FontFamily = "ProximaNova_Regular"
                };
                campo2.SetBinding(Label.TextProperty, "Campo2");
                filaTipoGasto.Children.Add(campo2);

                // The icon has no binding, so it appears on every item whatever the item's data.
                // The negative left margin pulls it 5 units toward Campo2, partly cancelling the
                // row's spacing.
                var iconoFinalizado = new Label
                {
                    Text = "\U000F0133",
                    FontFamily = "MaterialDesignIcons",
                    TextColor = Color.Green,
                    FontSize = 22,
                    Margin = new Thickness(-5.0, 0.0, 0.0, 0.0)
                };
                filaTipoGasto.Children.Add(iconoFinalizado);
                contenido.Children.Add(filaTipoGasto);

                var filaValor = new StackLayout { Orientation = StackOrientation.Horizontal };

                var signoPeso = new Label
                {
                    Text = "$",
                    FontFamily = "ProximaNova_Bold",
                    FontSize = 20,
                    TextColor = ColorDeRecurso("FontColorSecondary")
                };
                filaValor.Children.Add(signoPeso);

                var valor = new Label
                {
                    FontSize = 20,
                    FontFamily = "ProximaNova_Regular"
                };
                valor.SetBinding(Label.TextProperty, "ValorTipoGasto");
                filaValor.Children.Add(valor);
                contenido.Children.Add(filaValor);

                var filaFecha = new StackLayout { Orientation = StackOrientation.Horizontal };

                var fecha = new Label
                {
                    FontSize = 20,
                    FontFamily = "ProximaNova_Regular"
                };
                // Shows the timestamp as day/month/year with a 12-hour clock and an AM/PM
                // designator.
                fecha.SetBinding(Label.TextProperty, "FechaCreacionRegistro", stringFormat: "{0:dd/MM/yyyy hh:mm:ss tt}");
                filaFecha.Children.Add(fecha);
                contenido.Children.Add(filaFecha);

                frame.Content = contenido;

                var viewCell = new ViewCell();
                viewCell.View = frame;
                return viewCell;
            });
        }

        /// <summary>
        /// Looks the key up in the application-wide resources and casts the result. A missing key,
        /// or a value that is not a Color, throws instead of falling back to a default, so every
        /// key used above must be defined.
        /// </summary>
        static Color ColorDeRecurso(string clave)
        {
            return (Color)Application.Current.Resources[clave];
        }
    }
}
