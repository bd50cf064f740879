/*
 * Lets the user pick a start and end date, fetches rating records for logistic events in that
 * range through TransporteService, and binds them to a list whose rows come from
 * PlantillaCalificacion. Before binding, any nonzero manual rating and its note overwrite the
 * automatic fields, so each row shows the manual value when one exists.
 */
using System;
using System.Collections.Generic;
using Acr.UserDialogs;
using MelnoBex.Services.Operaciones;
using Microsoft.AppCenter.Crashes;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelnoBex.Views.Logistica
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HistorialCalificacionesView : ContentPage
    {
        public HistorialCalificacionesView()
        {
            InitializeComponent();

            // The navigation bar is hidden, so ImageButton_Clicked_Menu_Form pops the page
            // instead.
            NavigationPage.SetHasNavigationBar(this, false);
            lvCalificaciones.ItemTemplate = new DataTemplate(new PlantillaCalificacion().LoadDataTemplate);
        }

        private async void ImageButton_Clicked_Menu_Form(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        private async void btnBuscar_Clicked(object sender, EventArgs e)
        {
            try
            {
                UserDialogs.Instance.ShowLoading("Consultando");
                
                var transporteService = new TransporteService();

                // Each date is sent as a round-trip ("O") string of its date part, with the time
                // at midnight.
                var calificacionesEventoLogistico = await transporteService.ObtenerCalificacionesEventosLogisticos(
                    dtFechaInicial.Date.ToString("O"), dtFechaFinal.Date.ToString("O"));
                
                if (calificacionesEventoLogistico != null && calificacionesEventoLogistico.Count > 0)
                {
                    foreach (var calificacion in calificacionesEventoLogistico)
                    {
                        // Zero means no manual rating. For example, manual 4 with automatic 2 ends
                        // up showing 4 and the manual note, while manual 0 keeps the automatic
                        // rating. The records are changed in place.
                        if (calificacion.CalificacionManual != 0)
                        {
                            calificacion.CalificacionAutomatica = calificacion.CalificacionManual;
                            calificacion.ObservacionCalificacionAutomatica = calificacion.ObservacionCalificacionManual;
                        }
                    }
                    
                    lvCalificaciones.ItemsSource = calificacionesEventoLogistico;
                }
                else
                {
                    // With a null or empty result, the list keeps whatever it showed before.
                    await PopupNavigation.Instance.PushAsync(new Views.Popups.NotificacionesApp.WarningPopup("No se encontraron registros con las fechas seleccionadas"), true);
                }
            }
            catch (Exception error)
            {
                Crashes.TrackError(error, new Dictionary<string, string> { { "Usuario", GlobalSettings.UserName } });
                await PopupNavigation.Instance.PushAsync(new Popups.NotificacionesApp.ErrorPopup(
                    "Solicitud fallida por favor intenta más tarde. Mensaje: " + error.Message), true);
                // On any failure the app is reset to a new MasterView root, which discards this
                // page's navigation stack.
                Application.Current.MainPage = new NavigationPage(new MasterView());
            }
            finally
            {
                // Runs on every path, so the loading dialog shown at the start is always closed.
                UserDialogs.Instance.HideLoading();
            }
        }
    }
}
