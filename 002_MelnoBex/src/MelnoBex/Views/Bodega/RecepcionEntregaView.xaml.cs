/*
 * Builds the page for receiving deliveries: it binds the page to a new RecepcionOperacionViewModel
 * and gives collectionView an item template built in code. Each item shows a delete button above
 * an image of that item.
 */
using MelnoBex.ViewModels.Bodega;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelnoBex.Views.Bodega
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RecepcionEntregaView : ContentPage
    {
        public RecepcionEntregaView()
        {
            // InitializeComponent must run first because it creates the collectionView field that
            // the template assignment below uses.
            InitializeComponent();
            BindingContext = new RecepcionOperacionViewModel();
            collectionView.ItemTemplate = CrearPlantillaEvidencia();
        }

        private DataTemplate CrearPlantillaEvidencia()
        {
            return new DataTemplate(() =>
            {
                var contenedor = new StackLayout
                {
                    Margin = new Thickness(10, 0, 10, 0),
                    WidthRequest = 200
                };

                var barraAcciones = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal
                };

                var botonEliminar = new Button();
                // Inside the template each item's BindingContext is the item itself, so the
                // command is reached through collectionView's context, which is the page view
                // model.
                botonEliminar.SetBinding(Button.CommandProperty, new Binding("BindingContext.EliminarEvidenciaCommand", source: collectionView));
                // The whole item becomes the command parameter, telling the command which evidence
                // to remove.
                botonEliminar.SetBinding(Button.CommandParameterProperty, new Binding("."));
                botonEliminar.Text = "Eliminar";
                botonEliminar.Margin = new Thickness(10, 0, 0, 0);
                barraAcciones.Children.Add(botonEliminar);
                contenedor.Children.Add(barraAcciones);

                var imagen = new Image();
                // The item itself is the image source, so each item must be a value Image.Source
                // accepts.
                imagen.SetBinding(Image.SourceProperty, new Binding("."));
                imagen.Aspect = Aspect.AspectFit;
                imagen.Margin = new Thickness(10, 0, 10, 0);
                contenedor.Children.Add(imagen);

                return contenedor;
            });
        }
    }
}
