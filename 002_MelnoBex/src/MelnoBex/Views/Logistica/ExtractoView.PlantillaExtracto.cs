/*
 * Builds the card layout used for each transport-manifest item in a cell-based list, with captions
 * and values laid out in horizontal rows. CreateExtractoTemplate stacks one row per field, each
 * built by CreateRow from a bold caption and a bound value label from CreateValue. FindResource
 * supplies colours and a converter, checking the page's resources before the application's. The
 * views get their data only through bindings, so they show the fields of whichever item the cell
 * is given.
 */
using Xamarin.Forms;

namespace MelnoBex.Views.Logistica
{
    public partial class ExtractoView : Xamarin.Forms.ContentPage {

        private DataTemplate CreateExtractoTemplate()
        {
            // The factory runs once per cell the list creates, so each cell gets its own views and
            // its own resource lookups.
            return new DataTemplate(() =>
            {
                var content = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };

                content.Children.Add(CreateRow("N° Manifiesto:", 20,
                    CreateValue(new Binding("NumeroTransporte"), 20, "ProximaNova_Regular")));
                content.Children.Add(CreateRow("Fecha:", 20,
                    CreateValue(new Binding("FechaCreacion", stringFormat: "{0:MMMM dd, yyyy}"), 20, "ProximaNova_Regular")));
                // Passing null makes CreateValue skip the font assignment, so this value keeps the
                // label's default font family.
                content.Children.Add(CreateRow("Anulado:", 17,
                    CreateValue(new Binding("Anulado"), 17, null)));
                content.Children.Add(CreateRow("Placa:", 17,
                    CreateValue(new Binding("Placa"), 17, "ProximaNova_Regular")));
                content.Children.Add(CreateRow("Ruta:", 17,
                    CreateValue(new Binding("Ruta"), 17, "ProximaNova_Regular")));
                content.Children.Add(CreateRow("Anticipo: $", 17,
                    CreateValue(new Binding("Anticipo"), 17, "ProximaNova_Regular")));
                content.Children.Add(CreateRow("Reanticipo: $", 17,
                    CreateValue(new Binding("ReAnticipo"), 17, "ProximaNova_Regular")));
                content.Children.Add(CreateRow("L1 Descontado: $", 17,
                    CreateValue(new Binding("L1Descontado"), 17, "ProximaNova_Regular")));
                content.Children.Add(CreateRow("Total por Legalizar: $", 17,
                    CreateValue(new Binding("TotalporLegalizar"), 17, "ProximaNova_Regular")));
                content.Children.Add(CreateRow("Total Legalizado: $", 17,
                    CreateValue(new Binding("TotalLegalizado"), 17, "ProximaNova_Regular")));

                // Diferencia has two bindings on the same property: the text shows the raw value,
                // and the converter turns that value into a background colour.
                var diferencia = new Label { TextColor = Color.White };
                diferencia.SetBinding(Label.TextProperty, new Binding("Diferencia"));
                // The converter is fetched and cast each time a cell is built, so a missing key or
                // a resource of another type fails then, not when the page loads.
                diferencia.SetBinding(VisualElement.BackgroundColorProperty,
                    new Binding("Diferencia", converter: (IValueConverter)FindResource("colorDiferenciaExtractoConverter")));
                diferencia.FontSize = 17;
                diferencia.FontFamily = "ProximaNova_Regular";
                content.Children.Add(CreateRow("Diferencia: $", 17, diferencia));

                var frame = new Frame
                {
                    Padding = new Thickness(16),
                    Margin = new Thickness(10),
                    Content = content
                };
                // The border colour follows the app's light or dark theme, using the two
                // primary-colour resources.
                frame.SetAppThemeColor(Frame.BorderColorProperty,
                    (Color)FindResource("LightPrimaryColor"),
                    (Color)FindResource("DarkPrimaryColor"));

                return new ViewCell { View = frame };
            });
        }

        /// <summary>
        /// The caption is always styled in bold with the secondary font colour, and only its size
        /// varies. The value label is appended after it on the same line.
        /// </summary>
        private StackLayout CreateRow(string caption, double fontSize, Label value)
        {
            var row = new StackLayout { Orientation = StackOrientation.Horizontal };
            row.Children.Add(new Label
            {
                Text = caption,
                FontSize = fontSize,
                TextColor = (Color)FindResource("FontColorSecondary"),
                FontFamily = "ProximaNova_Bold"
            });
            row.Children.Add(value);
            return row;
        }

        /// <summary>
        /// A null fontFamily leaves the label's font unset; any other value is applied as given.
        /// </summary>
        private static Label CreateValue(BindingBase binding, double fontSize, string fontFamily)
        {
            var label = new Label();
            label.SetBinding(Label.TextProperty, binding);
            label.FontSize = fontSize;
            if (fontFamily != null)
                label.FontFamily = fontFamily;
            return label;
        }

        /// <summary>
        /// The application dictionary is indexed without a check, so a key absent from both
        /// dictionaries is not reported as null.
        /// </summary>
        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }
    }
}
