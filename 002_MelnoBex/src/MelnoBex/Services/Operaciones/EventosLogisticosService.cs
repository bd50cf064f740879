/*
 * Fetches the logistic events reported for the current driver and turns any failure into user
 * feedback instead of an exception. On error it records the exception in App Center with the user
 * name, shows an error popup and sends the user back to MasterView. The caller then receives an
 * empty list.
 */
using MelnoBex.Models.Operaciones;
using MelnoBex.Services.Common;
using MelnoBex.Views;
using MelnoBex.Views.Popups.NotificacionesApp;
using Microsoft.AppCenter.Crashes;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace MelnoBex.Services.Operaciones
{
    public class EventosLogisticosService : IEventosLogisticosService
    {
        private readonly IApiService _apiService;
        public EventosLogisticosService()
        {
            _apiService = DependencyService.Get<IApiService>();
        }

        public async Task<List<EventoLogistico>> SeleccionarEventosLogisticosReportados()
        {
            // Starts empty, so the method returns an empty list rather than null when the request
            // throws.
            List<EventoLogistico> eventosLogisticosList = new List<EventoLogistico>();
            try
            {
                eventosLogisticosList = await _apiService.GetAsync<List<EventoLogistico>>("Evento/SeleccionarEventosLogisticosporConductor");
            }
            catch (Exception ex)
            {
                var properties = new Dictionary<string, string>
                {
                    {"Usuario", GlobalSettings.UserName}
                };
                Crashes.TrackError(ex, properties);
                await PopupNavigation.Instance.PushAsync(new ErrorPopup("Ha ocurrido un error inesperado con la solicitud de los eventos logísticos, por favor vuelve a intentar más tarde o comunícate con el equipo de desarrollo. Detalle del error: " + ex.Message));
                // Resets the root page to a new MasterView and drops whatever page stack led here.
                Application.Current.MainPage = new NavigationPage(new MasterView());
            }
            return eventosLogisticosList;
        }
    }
}
