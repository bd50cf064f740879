/*
 * Builds a list-row template showing each item's bound "Nombre" text in a horizontal layout,
 * colored by a resource found first in this view's resources, then the application's, or failing
 * with a XAML parse exception.
 */
using Xamarin.Forms;

namespace MelnoBex.Views.Logistica {
    public partial class ReporteFallaView {

        private global::Xamarin.Forms.DataTemplate CrearPlantillaResultado() {
            // The factory runs for each cell created, so every row gets its own label and layout.
            return new global::Xamarin.Forms.DataTemplate(() => {
                global::Xamarin.Forms.Label etiqueta = new global::Xamarin.Forms.Label();
                etiqueta.SetBinding(global::Xamarin.Forms.Label.TextProperty, "Nombre");
                // The lookup repeats per cell, and the cast fails if the resource isn't a Color.
                etiqueta.TextColor = (global::Xamarin.Forms.Color)BuscarRecurso("FontColorSecondary");

                global::Xamarin.Forms.StackLayout contenedor = new global::Xamarin.Forms.StackLayout {
                    Orientation = global::Xamarin.Forms.StackOrientation.Horizontal
                };
                contenedor.Children.Add(etiqueta);

                return new global::Xamarin.Forms.ViewCell {
                    View = contenedor
                };
            });
        }

        private object BuscarRecurso(string clave) {
            object valor;
            if (this.Resources != null && this.Resources.TryGetValue(clave, out valor))
                return valor;
            // Reached only when the view lacks the key, so view-level resources override
            // application ones.
            if (global::Xamarin.Forms.Application.Current != null
                && global::Xamarin.Forms.Application.Current.Resources != null
                && global::Xamarin.Forms.Application.Current.Resources.TryGetValue(clave, out valor))
                return valor;
            throw new global::Xamarin.Forms.Xaml.XamlParseException("StaticResource not found for key " + clave);
        }
    }
}
