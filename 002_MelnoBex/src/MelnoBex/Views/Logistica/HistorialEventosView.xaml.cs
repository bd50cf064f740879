/*
 * Lists the reported logistics events and reloads them from the service each time the page
 * appears, with a loading dialog up meanwhile. Tapping an event opens its detail page.
 */
using System;
using Acr.UserDialogs;
using MelnoBex.Models.Operaciones;
using MelnoBex.Services.Operaciones;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelnoBex.Views.Logistica
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HistorialEventosView : ContentPage
    {
        public HistorialEventosView()
        {
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            UserDialogs.Instance.ShowLoading("Consultando");
            var eventos = await DependencyService.Get<IEventosLogisticosService>().SeleccionarEventosLogisticosReportados();
            lvEventos.ItemsSource = eventos;
            // The empty message shows for a null result as well as for zero events.
            lbMensaje.IsVisible = eventos == null || eventos.Count == 0;
            UserDialogs.Instance.HideLoading();
        }

        private async void lvEventos_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            await Navigation.PushAsync(new DetalleHistorialEventosView(e.Item as EventoLogistico));
        }
    }
}
