/*
 * Page for entering a travel expense against the active trip whose manifest, route and advance
 * amount are read from secure storage. On appearing it shows those values and fills the
 * expense-type picker from the local database, or warns and closes the page if there is no
 * manifest. Choosing a type shows and hides the toll picker, stop-reason picker, tanking checkbox
 * and amount field, and each branch resets the controls that belong to the other types. The toll
 * and checkbox handlers then adjust the amount field, so they depend on the type handler having
 * made the right controls visible first.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Pages;
using MelnoBex.Views.Popups.NotificacionesApp;
using MelnoBex.Models.Dinamicos;
using MelnoBex.Models.Operaciones;
using MelnoBex.Services.Common;
using Acr.UserDialogs;
using MelnoBex.Services.Dinamicos;

namespace MelnoBex.Views.GestionDocumental
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GastosViajeView : ContentPage
    {
        /// <summary>
        /// Both services are resolved through DependencyService in the constructor and are shared
        /// by the loading and selection handlers.
        /// </summary>
        private readonly ISecureStorageService _secureStorageService;
        private readonly IDatabaseLocalService _databaseLocalService;

        public GastosViajeView()
        {
            InitializeComponent();
            _secureStorageService = DependencyService.Get<ISecureStorageService>();
            _databaseLocalService = DependencyService.Get<IDatabaseLocalService>();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Loading runs only while no expense type is selected, so if the page appears again
            // after a choice, the form and its picker are left as they are.
            if (pickerTiposGastos.SelectedIndex == -1)
            {
                UserDialogs.Instance.ShowLoading("Consultando");
                var manifiestoCabecera = await _secureStorageService.GetAsync("manifiesto");
                var ruta = await _secureStorageService.GetAsync("ruta");
                var valorGirado = await _secureStorageService.GetAsync("valorGirado");
                // Without a stored manifest, the user is warned and the page is popped;
                // HideLoading still runs afterwards on both paths.
                if (manifiestoCabecera != null)
                {
                    manifiesteActivo.Text = $"{manifiestoCabecera} - {ruta}";
                    valorAnticipo.Text = valorGirado;

                    // Rows are filtered by a fixed IdItemDependiente value and only Nombre is
                    // added, so the picker holds plain strings that the type handler compares by
                    // text. Clearing first keeps repeated loads from stacking duplicate entries.
                    var tiposGastos = await _databaseLocalService.EjecutarLecturaSQL<AppListaItem>(@"select IdItem, IdLista, Nombre, Valor, IdItemDependiente from AppListaItem where IdItemDependiente = 32");
                    pickerTiposGastos.Items.Clear();
                    foreach (var tipo in tiposGastos)
                    {
                        pickerTiposGastos.Items.Add(tipo.Nombre);
                    }

                }
                else
                {
                    await PopupNavigation.Instance.PushAsync(new WarningPopup("No tiene un viaje activo actualmente", false));
                    await Navigation.PopAsync();
                }
                UserDialogs.Instance.HideLoading();
            }
        }

        async void ImageButton_Clicked_Menu_Form(System.Object sender, System.EventArgs e)
        {
            // The menu image button only pops this page off the navigation stack.
            await Navigation.PopAsync();
        }

        //Metodo implementado para ayudar a cargar los peajes de la ruta seleccionada y datos basicos
        public async void Picker_SelectedIndexChanged_TipoGasto_GV(object sender, EventArgs e)
        {
            Picker picker = sender as Picker;
            if (picker.SelectedItem == null) return;
            // The branches match the literal names "Peaje", "Varada" and "Tanqueo". Any other name
            // falls to the last branch, which shows a plain editable amount field.
            if (picker.SelectedItem.ToString() == "Peaje")
            {
                var manifiesto = await _secureStorageService.GetAsync("manifiesto");
                var codigoRuta = await _secureStorageService.GetAsync("codigoRuta");
                var configuracionVehicular = await _secureStorageService.GetAsync("configuracionVehicular");
                var servicio = new FormularioDinamicoService();
                // The toll list depends on the route code, vehicle configuration and manifest held
                // in secure storage.
                var listaPeajes = await servicio.ObtienePeajesPorRutaConfiguracion(codigoRuta, configuracionVehicular, manifiesto);


                pickerPeajes.IsVisible = true;
                // The picker binds PeajesManifiesto objects and not strings, and shows them
                // through NombrePeaje. This lets the toll handler cast SelectedItem back to read
                // ValorPeaje.
                pickerPeajes.ItemsSource = listaPeajes;
                pickerPeajes.ItemDisplayBinding = new Binding("NombrePeaje");

                pickerMotivoVarada.IsVisible = false;
                pickerMotivoVarada.Items.Clear();

                // The amount stays hidden until a toll is picked, and the toll handler then shows
                // it.
                valor.IsVisible = false;
                valor.Text = null;

                slCheckTanqueo.IsVisible = false;
                descripcion.Text = null;
            }
            else if (picker.SelectedItem.ToString() == "Varada")
            {
                // Stop reasons come from the same table as the expense types, under a different
                // fixed filter value.
                var motivosVarada = await _databaseLocalService.EjecutarLecturaSQL<AppListaItem>(@"select IdItem, IdLista, Nombre, Valor, IdItemDependiente from AppListaItem where IdItemDependiente = 33");
                foreach (var motivo in motivosVarada)
                {
                    pickerMotivoVarada.Items.Add(motivo.Nombre);
                }

                pickerMotivoVarada.IsVisible = true;

                valor.Placeholder = "Valor";
                valor.IsVisible = true;
                valor.IsEnabled = true;
                valor.Text = null;

                pickerPeajes.IsVisible = false;
                pickerPeajes.ItemsSource = null;

                slCheckTanqueo.IsVisible = false;
                descripcion.Text = null;
            }
            else if (picker.SelectedItem.ToString() == "Tanqueo")
            {
                slCheckTanqueo.IsVisible = true;
                // The checkbox is reset each time Tanqueo is chosen, so the amount starts out
                // editable.
                checkTanqueo.IsChecked = false;

                pickerPeajes.IsVisible = false;
                pickerPeajes.ItemsSource = null;

                valor.Placeholder = "Valor";
                valor.IsVisible = true;
                valor.IsEnabled = true;
                valor.Text = null;

                pickerMotivoVarada.IsVisible = false;
                pickerMotivoVarada.Items.Clear();

                descripcion.Text = null;
            }
            else
            {
                pickerPeajes.IsVisible = false;
                pickerPeajes.ItemsSource = null;

                valor.Placeholder = "Valor";
                valor.IsVisible = true;
                valor.IsEnabled = true;
                valor.Text = null;

                pickerMotivoVarada.IsVisible = false;
                pickerMotivoVarada.Items.Clear();

                slCheckTanqueo.IsVisible = false;
                descripcion.Text = null;
            }
        }

        private void peajes_SelectedIndexChanged_Peajes_GV(object sender, EventArgs e)
        {
            Picker picker = sender as Picker;
            PeajesManifiesto peajeSeleccionado = picker.SelectedItem as PeajesManifiesto;
            if (picker != null && picker.SelectedIndex != -1)
            {
                // A toll whose ValorPeaje is 0 leaves the amount blank under the placeholder
                // "Valor". Otherwise the amount is prefilled and stays editable; for example,
                // ValorPeaje 12500 sets the text to "12500" under "Valor Sugerido".
                if (peajeSeleccionado != null && peajeSeleccionado.ValorPeaje == 0)
                {
                    valor.Placeholder = "Valor";
                    valor.IsVisible = true;
                    valor.IsEnabled = true;
                    valor.Text = null;
                }
                else
                {
                    valor.Placeholder = "Valor Sugerido";
                    valor.IsVisible = true;
                    valor.IsEnabled = true;
                    valor.Text = peajeSeleccionado.ValorPeaje.ToString();
                }
            }
        }

        private void checkTanqueo_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            // Checking the box locks the amount at "0" and disables editing. Unchecking it enables
            // the field again and clears it.
            if ((sender as CheckBox).IsChecked)
            {
                valor.IsEnabled = false;
                valor.Text = "0";
            }
            else
            {
                valor.IsEnabled = true;
                valor.Text = null;
            }
        }

        async void btnCancelar(System.Object sender, System.EventArgs e)
        {
            // Cancel only opens a confirmation popup. This handler does not navigate or clear the
            // form itself.
            await PopupNavigation.Instance.PushAsync(new ConfirmacionPopup("¿Estas seguro que quieres cancelar la accion?", "Aceptar", "Cancelar"));
        }
    }
}
