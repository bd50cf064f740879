/*
 * Fetches the signed-in user's workday list, user record, current app state and user status from
 * the backend, keyed by the userName entry in secure storage. Two of the reads also act as an
 * offline cache. A successful answer is written to secure storage as JSON, and when the call
 * throws, the last stored copy is returned instead. The user and status reads fall back to new
 * empty objects, so they return a non-null value whenever they return. The send method reports
 * failures through App Center and an error popup, then returns an empty list.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using MelnoBex.Models.Dinamicos;
using MelnoBex.Models.Usuario;
using MelnoBex.Services.Common;
using MelnoBex.Views.Popups.NotificacionesApp;
using Microsoft.AppCenter.Crashes;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MelnoBex.Services.Dinamicos
{
    public class HomeDinamicoService: IHomeDinamicoService
    {
        private readonly IApiService _apiService;
        private readonly ISecureStorageService _secureStorageService;

        public HomeDinamicoService()
        {
            _apiService = DependencyService.Get<IApiService>();
            _secureStorageService = DependencyService.Get<ISecureStorageService>();
        }

        public async Task<List<AppHome>> ObtenerHomePorIdAsync()
        {
            var home = new List<AppHome>();

            // userName is read outside the try, so a storage failure reaches the caller instead of
            // triggering the cache fallback.
            var codigoUsuario = await _secureStorageService.GetAsync("userName");

            try
            {
                home = await _apiService.GetAsync<List<AppHome>>($"AppV3/SeleccionarJornadasLaboralesApp/{codigoUsuario}");
                // A null answer clears the cache. A later offline call then gets whatever
                // GetObjectAsync returns for a missing key, not stale workdays.
                if (home != null)
                    await _secureStorageService.SetObjectAsync("jornadaActivaJson", home);
                else
                    _secureStorageService.Remove("jornadaActivaJson");
            }
            catch (Exception e)
            {
                // Any exception, including having no network, returns the last cached list
                // instead.
                home = await _secureStorageService.GetObjectAsync<List<AppHome>>("jornadaActivaJson");
            }

            return home;
        }

        public async Task<List<AppHome>> EnviarHomePorIdAsync()
        {
            var home = new List<AppHome>();

            var codigoUsuario = await _secureStorageService.GetAsync("userName");

            try
            {
                // Posts with no body; the user code travels only in the path. On failure, home
                // stays the empty list created above.
                home = await _apiService.PostAsync<List<AppHome>>($"AppV3/GuardarJornadaLaboralApp/{codigoUsuario}");
            }
            catch (Exception ex)
            {
                var properties = new Dictionary<string, string> { { "Usuario", GlobalSettings.UserName } };
                Crashes.TrackError(ex, properties);
                await PopupNavigation.Instance.PushAsync(new ErrorPopup($"Ha ocurrido un error inesperado al enviar los datos, por favor intenta más tarde o comunicate con el equipo de soporte. Detalle del error: {ex.Message}"));
            }

            return home;
        }

        public async Task<Usuario> ObtenerUsuarioAsync()
        {
            var usuario = new Usuario();

            // Reads userName straight from Xamarin.Essentials SecureStorage, not the injected
            // service that the first two methods use.
            var codigoUsuario = await SecureStorage.GetAsync("userName");

            try
            {
                usuario = await _apiService.GetAsync<Usuario>($"AppV3/SeleccionarAppUsuario/{codigoUsuario}");
                if (usuario == null)
                {
                    usuario = new Usuario();
                }
            }
            catch (Exception)
            {
                usuario = new Usuario();
            }

            return usuario;
        }

        public async Task<AppEstado> ObtenerEstadoActualAppAsync()
        {
            AppEstado estado = null;

            var codigoUsuario = await SecureStorage.GetAsync("userName");

            try
            {
                // Only non-null answers are cached under ultimoEventoJson. A null answer is
                // returned as is and leaves the earlier cache in place, unlike the workday list,
                // whose cache is removed on null.
                estado = await _apiService.GetAsync<AppEstado>($"AppV3/ObtenerEstadoActualApp/{codigoUsuario}");
                if (estado != null)
                {
                    await _secureStorageService.SetObjectAsync("ultimoEventoJson", estado);
                }
            }
            catch (Exception)
            {
                estado = await _secureStorageService.GetObjectAsync<AppEstado>("ultimoEventoJson");
            }

            return estado;
        }

        public async Task<AppEstadoUsuario> ObtenerAppEstadoUsuario()
        {
            // Not cached: a null answer and an exception both give a new empty AppEstadoUsuario.
            var estadoUsuario = new AppEstadoUsuario();

            var codigoUsuario = await SecureStorage.GetAsync("userName");

            try
            {
                estadoUsuario = await _apiService.GetAsync<AppEstadoUsuario>($"AppV3/SeleccionarAppEstadoUsuario/{codigoUsuario}");
                if (estadoUsuario == null)
                {
                    estadoUsuario = new AppEstadoUsuario();
                }
            }
            catch (Exception)
            {
                estadoUsuario = new AppEstadoUsuario();
            }

            return estadoUsuario;
        }
    }
}
