/*
 * Logs a user in by posting the credentials to the API route held in _path. On success it keeps
 * the token, its expiry, the user name and the password in secure storage, and also sets
 * GlobalSettings.UserName. RefrescarSesionUsuario reads the stored name and password back and runs
 * Login again, so it depends on an earlier successful Login having saved them. Logout clears all
 * of secure storage and stops automatic background location reporting.
 */
using MelnoBex.Models.Autenticacion;
using MelnoBex.Models.General;
using MelnoBex.Models.Usuario;
using MelnoBex.Services.Common;
using MelnoBex.Services.Dinamicos;
using Jurassic;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelnoBex.Services.Autenticacion
{
    public class AutenticacionService : IAutenticacionService
    {
        private readonly string _path;
        private readonly IApiService _apiService;
        private readonly ISecureStorageService _secureStorageService;

        /// <summary>
        /// Dependencies come from the Xamarin.Forms DependencyService when the object is built, so
        /// the IApiService and ISecureStorageService implementations must be registered before an
        /// instance is created.
        /// </summary>
        public AutenticacionService()
        {
            _path = "Autenticar";
            _apiService = DependencyService.Get<IApiService>();
            _secureStorageService = DependencyService.Get<ISecureStorageService>();
        }

        public async Task<AuthResponse> Login(AuthRequest authRequest)
        {
            // Se utiliza para inicioalizar la clase FormularioDinamico
            var formularioDinamicoService = new FormularioDinamicoService();

            authRequest.ParametrosAdicionales = "Version: 3.2.0.7";
            authRequest.ClaimResourceName = "app_movil";

            // A null response means the login failed: nothing is stored and the caller gets null.
            var response = await _apiService.PostAsync<AuthResponse>(_path, authRequest);
            if (response == null)
                return null;

            // The "userName" and "password" keys are the ones RefrescarSesionUsuario reads back,
            // so renaming them here breaks session refresh.
            await _secureStorageService.SetAsync("token", response.access_token);
            await _secureStorageService.SetAsync("userName", authRequest.NombreUsuario);
            GlobalSettings.UserName = authRequest.NombreUsuario;
            // The expiry is stored as text through ToString, so any reader must parse it back from
            // that format.
            await _secureStorageService.SetAsync("tokenExpiracion", response.expires.ToString());
            await _secureStorageService.SetAsync("password", authRequest.Password);
            return response;
        }

        public void Logout()
        {
            // RemoveAll clears every key in secure storage, not only the keys Login wrote.
            _secureStorageService.RemoveAll();
            var ubicacionService = DependencyService.Get<IUbicacionSegundoPlanoService>();
            ubicacionService.DetenerReporteUbicacionAutomatica();
        }

        public async Task RefrescarSesionUsuario()
        {
            var authRequest = new AuthRequest
            {
                NombreUsuario = await _secureStorageService.GetAsync("userName"),
                Password = await _secureStorageService.GetAsync("password")
            };

            // The result of Login is thrown away, so callers cannot tell whether the refresh
            // succeeded.
            await Login(authRequest);
        }

        public async Task<string> Registrar(UsuarioRegistrarse usuario)
        {
            return await _apiService.PostAsync<string>("Registrar", usuario);
        }

        public async Task<bool> RecuperarClave(string usuario)
        {
            bool respuesta = false;

            string uri = "recuperarContrasenia/" + usuario;
            HttpResponseMessage recupero = await _apiService.GetAsync<HttpResponseMessage>(uri);
            // Both a null result and a 200 status count as success. Any other status, such as 404,
            // returns false.
            if (recupero == null || recupero.StatusCode == HttpStatusCode.OK)
            {
                respuesta = true;
            }
            else
            {
                respuesta = false;
            }

            return respuesta;
        }
    }
}
