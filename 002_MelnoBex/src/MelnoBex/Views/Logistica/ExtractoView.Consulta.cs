/*
 * Handles the query button on the driver statements page by fetching the statements between the
 * two chosen dates and showing them in the list. A loading indicator covers the whole request.
 * With no connection, a warning is shown and the page is popped. Any exception is logged to App
 * Center with the user name, and the app restarts at a fresh main page.
 */
using Acr.UserDialogs;
using MelnoBex.Models;
using MelnoBex.Models.Operaciones;
using MelnoBex.Services.Operaciones;
using MelnoBex.Views.Popups.NotificacionesApp;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelnoBex.Views.Logistica
{
    public partial class ExtractoView : ContentPage
    {
        private async void btEnviar_Clicked(object sender, EventArgs e)
        {

            try
            {
                UserDialogs.Instance.ShowLoading("Consultando");

                if (_networkHelper.ValidarEstadoConexion())
                {
                    TransporteService transporteService = new TransporteService();

                    // Both dates are sent as day-first text with two-digit day and month and a
                    // four-digit year, so the service receives the date part only.
                    List<ReporteExtractoConductor> lstReporte = await transporteService.ObtenerExtractosPorFecha(dtFechaInicial.Date.ToString("dd/MM/yyyy"), dtFechaFinal.Date.ToString("dd/MM/yyyy"));

                    // An empty result leaves the list's earlier ItemsSource in place, so rows from
                    // a previous query stay visible under the warning.
                    if (lstReporte.Count > 0)
                    {
                        lvExtractos.ItemsSource = lstReporte;
                    }
                    else if(lstReporte.Count == 0)
                    {
                        await PopupNavigation.Instance.PushAsync(new WarningPopup("No se encontraron registros con las fechas seleccionadas"));
                    }

                }
                else
                {
                    await PopupNavigation.Instance.PushAsync(new WarningPopup("En este momento no cuenta con una conexión a internet estable, por favor intente más tarde"));
                    //Vuelvo a la forma Inicial
                    await Application.Current.MainPage.Navigation.PopAsync();

                }
            }
            catch (Exception x)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(x, new Dictionary<string, string> { { "Usuario", GlobalSettings.UserName } });
                await PopupNavigation.Instance.PushAsync(new ErrorPopup($"Solicitud fallida por favor intenta más tarde. Mensaje: {x.Message}"));
                // Replacing MainPage drops the whole navigation stack instead of popping back one
                // page.
                Application.Current.MainPage = new NavigationPage(new MasterView());
            }
            finally
            {
                // The finally block also runs after the catch and after the offline pop, so the
                // loading indicator is hidden on every path.
                UserDialogs.Instance.HideLoading();
            }




        }
    }
}
