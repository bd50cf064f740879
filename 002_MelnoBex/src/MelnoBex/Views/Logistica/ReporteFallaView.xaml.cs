/*
 * Drives a failure-report form: four pickers cascade from system to subsystem to component to
 * failure, each filled from the local AppListaItem table by matching IdItemDependiente to the
 * parent's IdItem. A search list of list-29 items lets the user pick a component directly; the tap
 * handler then fills all four pickers upward and downward from it. While filled that way, each
 * picker's ClassId holds a "search..." marker, and the change handlers check it so they don't
 * reload the children. The refresh handler clears those markers and the fields, bringing back the
 * normal cascade. An attachment carousel is built in code and bound to the page's BindingContext.
 */
using MelnoBex.Models.Dinamicos;
using MelnoBex.Services.Common;
using MelnoBex.Views.Popups.NotificacionesApp;
using Rg.Plugins.Popup.Services;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelnoBex.Views.Logistica
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReporteFallaView : ContentPage
    {
        /// <summary>
        /// Counts taps on search results; searchResults_ItemTapped reads it before incrementing, so
        /// the first tap sees 0, the second 1, and so on.
        /// </summary>
        int incrementable;
        public ReporteFallaView()
        {
            InitializeComponent();
            searchResults.ItemTemplate = CrearPlantillaResultado();
            // ArmarAdjunto runs here, before BindingContext could be set from outside, and its
            // bindings take BindingContext as their source at this moment.
            ArmarAdjunto();
            _databaseLocalService = DependencyService.Get<IDatabaseLocalService>();
        }
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Loading only while no system is selected means that returning to this page with a
            // selection keeps the pickers as they were instead of reloading them.
            if (pickerSistema.SelectedIndex == -1)
            {
                // Rows with IdItemDependiente = 1 are the top level of the cascade, i.e. the
                // systems.
                var result = await _databaseLocalService.EjecutarLecturaSQL<AppListaItem>($"select IdItem, IdLista, Nombre, Valor, IdItemDependiente from AppListaItem where IdItemDependiente = 1");

                pickerSistema.ItemsSource = result;

                pickerSistema.ItemDisplayBinding = new Binding("Nombre");

                //SEARCH= COMPONENTES

                var componentes = await _databaseLocalService.EjecutarLecturaSQL<AppListaItem>($"select IdItem, IdLista, Nombre, Valor, IdItemDependiente from AppListaItem where IdLista = 29 order by Nombre asc");

                searchResults.ItemsSource = componentes;

                searchResults.GroupDisplayBinding = new Binding("Nombre");
            }

        }
        /// <summary>
        /// Evento encargado de armar adjunto carrusel
        /// </summary>
        private void ArmarAdjunto()
        {
            var collectionView = new CollectionView()
            {
                ItemsLayout = LinearItemsLayout.Horizontal,
                HeightRequest = 200,
            };
            // Both bindings use BindingContext as their explicit source, so ImagenesPahtsList
            // feeds the items and IsVisibleAdjuntosCarrusel toggles the whole carousel.
            collectionView.SetBinding(CollectionView.ItemsSourceProperty, new Binding("ImagenesPahtsList", source: BindingContext));
            collectionView.SetBinding(CollectionView.IsVisibleProperty, new Binding("IsVisibleAdjuntosCarrusel", source: BindingContext));

            collectionView.ItemTemplate = new DataTemplate(() =>
            {

                StackLayout stackLayoutImageCarrusel = new StackLayout()
                {
                    Margin = new Thickness(10, 0),
                    WidthRequest = 200
                };

                Image image = new Image()
                {
                    Aspect = Aspect.AspectFit,
                    Margin = new Thickness(10, 0)
                };
                // Each item is the image source itself, bound with the "." path.
                image.SetBinding(Image.SourceProperty, ".");

                Button buttonDelete = new Button()
                {
                    Text = " 🗑 Eliminar",
                    Margin = new Thickness(10, 5),
                };
                // The command comes from the page's context and not the item's, and the item
                // itself is passed as the parameter, so the command knows which attachment to
                // remove.
                buttonDelete.SetBinding(Button.CommandProperty, new Binding("EliminarAdjuntoCommand", source: BindingContext));
                buttonDelete.SetBinding(Button.CommandParameterProperty, ".");

                stackLayoutImageCarrusel.Children.Add(buttonDelete);
                stackLayoutImageCarrusel.Children.Add(image);

                return stackLayoutImageCarrusel;
            });
            slContentAdjunto.Children.Add(collectionView);
        }

        private readonly IDatabaseLocalService _databaseLocalService;

        private async void pickerSistema_SelectedIndexChanged(object sender, EventArgs e)
        {
            var picker = sender as Picker;
            // Clearing ItemsSource here or in the other handlers can fire this event again; this
            // check makes such calls do nothing.
            if (pickerSistema.ItemsSource != null)
            {
                // A "searchSistema" marker means searchResults_ItemTapped filled the pickers, so
                // the already-loaded children must not be wiped and reloaded.
                if (picker.ClassId != "searchSistema")
                {

                    // Every level below the system is cleared first, so a stale subsystem,
                    // component or failure from the previous system can't stay selected.
                    if (pickerSubsistema.ItemsSource != null)
                    {
                        pickerSubsistema.ItemsSource = null;
                    }

                    if (pickerComponente.ItemsSource != null)
                    {
                        pickerComponente.ItemsSource = null;
                    }

                    if (pickerFallo.ItemsSource != null)
                    {
                        pickerFallo.ItemsSource = null;
                    }

                    var selectedItem = picker.SelectedItem as AppListaItem;

                    // The children of a node are the rows whose IdItemDependiente equals its
                    // IdItem; for example, a system with IdItem 5 lists the rows with
                    // IdItemDependiente = 5.
                    var resultSubsistema = await _databaseLocalService.EjecutarLecturaSQL<AppListaItem>($"select IdItem, IdLista, Nombre, Valor, IdItemDependiente from AppListaItem where IdItemDependiente = {selectedItem.IdItem}");

                    pickerSubsistema.ItemsSource = resultSubsistema;

                    pickerSubsistema.ItemDisplayBinding = new Binding("Nombre");
                }
            }
        }
        private async void pickerSubsistema_SelectedIndexChanged(object sender, EventArgs e)
        {
            var picker = sender as Picker;

            if (pickerSubsistema.ItemsSource != null)
            {
                // The same search-marker guard as in the system handler, one level lower.
                if (picker.ClassId != "searchSubsistema")
                {
                    if (pickerComponente.ItemsSource != null)
                    {
                        pickerComponente.ItemsSource = null;
                    }

                    if (pickerFallo.ItemsSource != null)
                    {
                        pickerFallo.ItemsSource = null;
                    }

                    var selectedItem = picker.SelectedItem as AppListaItem;

                    var resultComponente = await _databaseLocalService.EjecutarLecturaSQL<AppListaItem>($"select IdItem, IdLista, Nombre, Valor, IdItemDependiente from AppListaItem where IdItemDependiente = {selectedItem.IdItem}");

                    pickerComponente.ItemsSource = resultComponente;

                    pickerComponente.ItemDisplayBinding = new Binding("Nombre");
                }
            }
        }
        private async void pickerComponente_SelectedIndexChanged(object sender, EventArgs e)
        {
            var picker = sender as Picker;
            if (pickerComponente.ItemsSource != null)
            {
                // The last link of the cascade: a component's children are its failures, loaded
                // into pickerFallo.
                if (picker.ClassId != "searchComponente")
                {
                    if (pickerFallo.ItemsSource != null)
                    {
                        pickerFallo.ItemsSource = null;
                    }

                    var selectedItem = picker.SelectedItem as AppListaItem;

                    var result = await _databaseLocalService.EjecutarLecturaSQL<AppListaItem>($"select IdItem, IdLista, Nombre, Valor, IdItemDependiente from AppListaItem where IdItemDependiente = {selectedItem.IdItem}");

                    pickerFallo.ItemsSource = result;

                    pickerFallo.ItemDisplayBinding = new Binding("Nombre");
                }
            }
        }

        private async void ImageButton_Clicked_Menu_Form(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        async void btnCancelar(System.Object sender, System.EventArgs e)
        {
            var popup = new ConfirmacionPopup("¿Estas seguro que quieres cancelar la accion?", "Aceptar", "Cancelar");
            await PopupNavigation.Instance.PushAsync(popup, true);

        }
        /// <summary>
        /// Each keystroke queries the whole list 29 again, then filters it in memory.
        /// </summary>
        private async void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            //SEARCH= COMPONENTES

            var result = await _databaseLocalService.EjecutarLecturaSQL<AppListaItem>($"select IdItem, IdLista, Nombre, Valor, IdItemDependiente from AppListaItem where IdLista = 29 order by Nombre asc");

            // Matching is by prefix, ignoring case under the current culture: "fr" matches "Freno"
            // but not "Sin freno". An empty text matches every item.
            searchResults.ItemsSource = result.Where(s => s.Nombre.StartsWith(e.NewTextValue, StringComparison.CurrentCultureIgnoreCase));
        }

        private async void searchResults_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // All pickers are emptied before the markers are set, while the ClassIds from any
            // earlier state still apply.
            pickerSistema.ItemsSource = null;
            pickerSubsistema.ItemsSource = null;
            pickerComponente.ItemsSource = null;
            pickerFallo.ItemsSource = null;

            // These markers stop the SelectedIndexChanged handlers from cascading while this
            // method sets SelectedIndex on each picker below.
            pickerSistema.ClassId = "searchSistema";
            pickerSubsistema.ClassId = "searchSubsistema";
            pickerComponente.ClassId = "searchComponente";
            pickerFallo.ClassId = "searchFallo";

            // index is the number of earlier taps: 0 on the first tap, after which incrementable
            // becomes 1.
            int index = incrementable;

            incrementable++;

            if (index > 0) 
            {
                pickerComponente.Items.Clear();
                pickerSubsistema.Items.Clear();
                pickerSistema.Items.Clear();
                pickerFallo.Items.Clear();
            }

            var selectedItem = e.Item as AppListaItem;

            // Querying by IdItem returns the tapped component's own row, so pickerComponente gets
            // a list of that component.
            var result = await _databaseLocalService.EjecutarLecturaSQL<AppListaItem>($"select IdItem, IdLista, Nombre, Valor, IdItemDependiente from AppListaItem where IdItem = {selectedItem.IdItem}");

            pickerComponente.ItemsSource = result;
            pickerComponente.ItemDisplayBinding = new Binding("Nombre");
            pickerComponente.SelectedIndex = index;


            // Walking upward: the component's IdItemDependiente is its parent's IdItem, which
            // yields the subsystem row.
            var resultSubsistema = await _databaseLocalService.EjecutarLecturaSQL<AppListaItem>($"select IdItem, IdLista, Nombre, Valor, IdItemDependiente from AppListaItem where IdItem = {selectedItem.IdItemDependiente}");

            pickerSubsistema.ItemsSource = resultSubsistema;
            pickerSubsistema.ItemDisplayBinding = new Binding("Nombre");
            pickerSubsistema.SelectedIndex = index;

            // For each subsystem row, its own IdItemDependiente leads one more level up to the
            // system, which fills pickerSistema.
            foreach (AppListaItem item in resultSubsistema)
            {
                var resultSistema = await _databaseLocalService.EjecutarLecturaSQL<AppListaItem>($"select IdItem, IdLista, Nombre, Valor, IdItemDependiente from AppListaItem where IdItem = {item.IdItemDependiente}");

                pickerSistema.ItemsSource = resultSistema;
                pickerSistema.ItemDisplayBinding = new Binding("Nombre");
                pickerSistema.SelectedIndex = index; 
            }

            // Walking downward: the failures are the rows whose IdItemDependiente is the tapped
            // component's IdItem, the same rule the component handler uses.
            var resultFallo = await _databaseLocalService.EjecutarLecturaSQL<AppListaItem>($"select IdItem, IdLista, Nombre, Valor, IdItemDependiente from AppListaItem where IdItemDependiente = {selectedItem.IdItem}");

            pickerFallo.ItemsSource = resultFallo;

            pickerFallo.ItemDisplayBinding = new Binding("Nombre");
        }

        /// <summary>
        /// Método encargado de manejar el evento REFRESHING
        /// </summary>

        private async void RefreshView_Refreshing(object sender, EventArgs e)
        {
            //reiniciando los datos a su estado original
            searchFallos.Text = string.Empty;
            // Clearing these ClassIds turns the normal cascade in the three change handlers back
            // on after a search.
            pickerSistema.ClassId = pickerSubsistema.ClassId = pickerComponente.ClassId = null;
            pickerSistema.ItemsSource = null;
            pickerSubsistema.ItemsSource = null;
            pickerComponente.ItemsSource = null;
            pickerFallo.ItemsSource = null;
            kms.Text = string.Empty;
            obs.Text = string.Empty;

            // Reloads the top-level systems as OnAppearing does, so the form starts from the first
            // level again.
            var result = await _databaseLocalService.EjecutarLecturaSQL<AppListaItem>($"select IdItem, IdLista, Nombre, Valor, IdItemDependiente from AppListaItem where IdItemDependiente = 1");

            pickerSistema.ItemsSource = result;

            pickerSistema.ItemDisplayBinding = new Binding("Nombre");

            // The spinner stays up for two seconds after reloading, then it is stopped by hand,
            // since the refresh indicator is turned off only here.
            await Task.Delay(2000);
            refreshing.IsRefreshing = false;
        }
    }
}
