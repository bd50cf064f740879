/*
 * Builds the evidence list's item template in code: each item becomes a fixed-width card that
 * shows the item as an image, with a delete button above it that sends that item to the page view
 * model's command.
 */
using MelnoBex.ViewModels;
using MelnoBex.ViewModels.GestionDocumental;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.UI.Views.Options;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelnoBex.Views.GestionDocumental
{
    public partial class GastosViajeView : ContentPage
    {
        /// <summary>
        /// Chaining to the parameterless constructor runs its setup before the binding context and
        /// template are set here.
        /// </summary>
        public GastosViajeView(GastosViajeViewModel viewModel) : this()
        {
            this.BindingContext = viewModel;

            collectionView.ItemTemplate = new DataTemplate(() =>
            {
                var eliminarButton = new Button()
                {
                    Text = "Eliminar",
                    Margin = new Thickness(10, 0, 0, 0)
                };
                // Inside a cell the BindingContext is the item, so the command is reached through
                // collectionView's BindingContext instead.
                eliminarButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.EliminarEvidenciaCommand", source: collectionView));
                // "." passes the whole item, telling the command which evidence to remove.
                eliminarButton.SetBinding(Button.CommandParameterProperty, ".");

                var imagen = new Image()
                {
                    Aspect = Aspect.AspectFit,
                    Margin = new Thickness(10, 0, 10, 0)
                };
                // The item itself serves as the image source.
                imagen.SetBinding(Image.SourceProperty, ".");

                return new StackLayout()
                {
                    Children = {
                        new StackLayout()
                        {
                            Orientation = StackOrientation.Horizontal,
                            Children = {
                                eliminarButton
                            }
                        },
                        imagen
                    },
                    WidthRequest = 200,
                    Margin = new Thickness(10, 0, 10, 0)
                };
            });
        }
    }
}
