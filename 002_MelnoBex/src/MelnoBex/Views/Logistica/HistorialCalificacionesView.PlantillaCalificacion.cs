/*
 * Builds in code, rather than in XAML, the list cell that shows one rating record.
 * LoadDataTemplate creates a new ViewCell that holds a themed Frame. Inside the frame is a
 * vertical stack of four horizontal rows, and each row pairs a bold caption with a regular label
 * bound to one property of the cell's binding context. The values come from whatever object
 * becomes the cell's BindingContext, so the four binding paths must match that object's property
 * names. Colors are read from Application.Current.Resources while the cell is built, so those keys
 * must already exist and hold Color values.
 */
using MelnoBex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelnoBex.Views.Logistica
{
    /// <summary>
    /// Historial calificaciones
    /// </summary>
    public partial class HistorialCalificacionesView : ContentPage
    {
        private sealed partial class PlantillaCalificacion
        {
            /// <summary>
            /// Returns object so it can act as a DataTemplate factory. Each call builds a separate
            /// tree of views, so no view is shared between cells.
            /// </summary>
            internal object LoadDataTemplate()
            {
                ViewCell viewCell = new ViewCell();
                Frame frame = new Frame
                {
                    Padding = 16.0,
                    Margin = new Thickness(10.0)
                };
                // The border follows the app theme. The first color is used in light mode and the
                // second in dark mode, and it switches without rebuilding the cell.
                frame.SetAppThemeColor(Frame.BorderColorProperty,
                    (Color)Application.Current.Resources["LightPrimaryColor"],
                    (Color)Application.Current.Resources["DarkPrimaryColor"]);
                // The stack keeps its default vertical orientation, so the four rows appear top to
                // bottom in the order they are added.
                StackLayout contenido = new StackLayout();

                StackLayout manifiestoLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal
                };
                Label manifiestoTitulo = new Label
                {
                    Text = "N° Manifiesto:",
                    FontSize = 20.0,
                    FontFamily = "ProximaNova_Bold"
                };
                // The caption color is cast from the resource once, when the cell is built. It is
                // not a dynamic resource reference, so a later change to FontColorSecondary does
                // not reach cells that already exist.
                manifiestoTitulo.TextColor = (Color)Application.Current.Resources[
                    "FontColorSecondary"
                    ];
                manifiestoLayout.Children.Add(manifiestoTitulo);
                Label manifiestoValor = new Label
                {
                    FontSize = 20.0,
                    FontFamily = "ProximaNova_Regular"
                };
                // The binding has no Source, so it resolves against the BindingContext that the
                // frame and labels inherit from the ViewCell. If that object has no
                // NumeroManifiesto property, the label stays blank.
                BindingBase binding = new Binding
                {
                    Path = "NumeroManifiesto"
                };
                manifiestoValor.SetBinding(Label.TextProperty, binding);
                manifiestoLayout.Children.Add(manifiestoValor);
                contenido.Children.Add(manifiestoLayout);

                StackLayout fechaLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal
                };
                Label fechaTitulo = new Label
                {
                    Text = "Fecha:",
                    FontSize = 20.0,
                    FontFamily = "ProximaNova_Bold"
                };
                fechaTitulo.TextColor = (Color)Application.Current.Resources[
                    "FontColorSecondary"
                    ];
                fechaLayout.Children.Add(fechaTitulo);
                Label fechaValor = new Label
                {
                    FontSize = 20.0,
                    FontFamily = "ProximaNova_Regular"
                };
                // Each label gets its own new Binding object. The variable is reassigned, not the
                // earlier instance.
                binding = new Binding
                {
                    Path = "FechaCalificacion"
                };
                // No StringFormat is set, so the label shows the value's default string
                // conversion. For a DateTime, that follows the current culture's format.
                fechaValor.SetBinding(Label.TextProperty, binding);
                fechaLayout.Children.Add(fechaValor);
                contenido.Children.Add(fechaLayout);

                StackLayout calificacionLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal
                };
                Label calificacionTitulo = new Label
                {
                    Text = "Calificación: ",
                    FontSize = 17.0,
                    FontFamily = "ProximaNova_Bold"
                };
                calificacionTitulo.TextColor = (Color)Application.Current.Resources[
                    "FontColorSecondary"
                    ];
                calificacionLayout.Children.Add(calificacionTitulo);
                Label calificacionValor = new Label
                {
                    FontSize = 20.0,
                    FontFamily = "ProximaNova_Regular"
                };
                binding = new Binding
                {
                    Path = "CalificacionAutomatica"
                };
                calificacionValor.SetBinding(Label.TextProperty, binding);
                calificacionLayout.Children.Add(calificacionValor);
                contenido.Children.Add(calificacionLayout);

                StackLayout observacionLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal
                };
                Label observacionTitulo = new Label
                {
                    Text = "Observación: ",
                    FontSize = 17.0,
                    FontFamily = "ProximaNova_Bold"
                };
                observacionTitulo.TextColor = (Color)Application.Current.Resources[
                    "FontColorSecondary"
                    ];
                observacionLayout.Children.Add(observacionTitulo);
                Label observacionValor = new Label
                {
                    FontSize = 20.0,
                    FontFamily = "ProximaNova_Regular"
                };
                binding = new Binding
                {
                    Path = "ObservacionCalificacionAutomatica"
                };
                observacionValor.SetBinding(Label.TextProperty, binding);
                observacionLayout.Children.Add(observacionValor);
                contenido.Children.Add(observacionLayout);

                // Assigning the stack to the frame, and the frame to the cell, completes the tree.
                // The cell is returned without a BindingContext, which is left to the container
                // that uses the template.
                frame.Content = contenido;
                viewCell.View = frame;
                return viewCell;
            }
        }
    }
}
