/*
 * Runs the login screen. NombreUsuario and Password raise change notifications so a bound view
 * stays in step. LoginCommand runs Login, which first requires both fields to be non-empty and
 * then calls the authentication service. When a non-empty access token comes back, it runs the
 * user checks, loads the user and the dynamic app data in a fixed order, greets the user and
 * replaces the main page with the "MasterView" root. Every failure is shown as a popup, and
 * exceptions are also reported to App Center Crashes.
 */
using MelnoBex.Models.Autenticacion;
using MelnoBex.Services.Autenticacion;
using MelnoBex.Services.Common;
using MelnoBex.Services.Dinamicos;
using MelnoBex.Services.Usuarios;
using MelnoBex.Views.Popups.NotificacionesApp;
using Microsoft.AppCenter.Crashes;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;
using MelnoBex.ViewModels.Base;
using Acr.UserDialogs;



namespace MelnoBex.ViewModels.Autenticacion
{
    public class LoginViewModel : BaseViewModel
    {
        private string _nombreUsuario;
        private string _password;
        /// <summary>
        /// The services are resolved once in the constructor and reused by every run of Login.
        /// </summary>
        private readonly IAutenticacionService _authService;
        private readonly IUsuarioService _usuarioService;
        private readonly INavigationService _navigationService;
        private readonly IAppDinamicaService _appDinamicaService;

        public string NombreUsuario
        {
            get { return _nombreUsuario; }
            set
            {
                _nombreUsuario = value;
                OnPropertyChanged(nameof(NombreUsuario));
            }
        }
        public string Password
        {
            get { return _password; }
            set
            {
                _password = value;
                OnPropertyChanged(nameof(Password));
            }
        }
        public IAsyncCommand LoginCommand { get; }
        /// <summary>
        /// DependencyService must have the three services registered, and App.NavigationService
        /// must be set, before this view model is created; otherwise these fields stay null and
        /// Login fails on first use.
        /// </summary>
        public LoginViewModel()
        {
            _authService = DependencyService.Get<IAutenticacionService>();
            _usuarioService = DependencyService.Get<IUsuarioService>();
            _appDinamicaService = DependencyService.Get<IAppDinamicaService>();
            _navigationService = App.NavigationService;
            LoginCommand = new AsyncCommand(Login);
        }

        private async Task Login()
        {
            // The loading indicator appears before validation, so even the warning branches show
            // it briefly; every path reaches HideLoading at the end.
            UserDialogs.Instance.ShowLoading("Autenticando...");
            if (!string.IsNullOrEmpty(_nombreUsuario))
            {
                if (!string.IsNullOrEmpty(_password))
                {
                    try
                    {
                        var authResult = await _authService.Login(new AuthRequest() { NombreUsuario = _nombreUsuario, Password = _password });
                        // A null or empty token counts as a failed request and shows an error
                        // popup; no exception is raised for it.
                        if (!string.IsNullOrEmpty(authResult.access_token))
                        {
                            // The four awaited calls run one after another. If any of them throws,
                            // control jumps to the catch, the remaining steps are skipped and the
                            // main page is not replaced.
                            await _usuarioService.VerificarUsuarioNuevoAsync(_nombreUsuario);
                            var usuario = await _usuarioService.ObtenerUsuarioCoreAsync(_nombreUsuario);
                            await _appDinamicaService.VerificarVersionAppDinamica();
                            await _usuarioService.ObtenerListasDinamicasOnlinePorIdUsuario(_nombreUsuario);
                            // A null NombreUsuario on the loaded user makes ToUpper throw, and the
                            // catch below handles it like any other failure.
                            await PopupNavigation.Instance.PushAsync(new SuccessPopup("Bienvenido " + usuario.NombreUsuario.ToUpper() + ", te has autenticado con éxito"));
                            // The cast needs App.NavigationService to be the concrete
                            // NavigationService; any other implementation throws
                            // InvalidCastException, which is handled by the catch.
                            Application.Current.MainPage = ((NavigationService)_navigationService).SetRootPage("MasterView");
                        }
                        else
                        {
                            await PopupNavigation.Instance.PushAsync(new ErrorPopup("No se proceso correctamente la solicitud, intenta de nuevo"));
                        }

                    }
                    catch (Exception ex)
                    {
                        // The error is tagged with GlobalSettings.UserName, not the name typed on
                        // this screen.
                        Crashes.TrackError(ex, new Dictionary<string, string> { { "Usuario", GlobalSettings.UserName } });
                        await PopupNavigation.Instance.PushAsync(new ErrorPopup("Detalle de error: " + ex.Message));
                    }
                }
                else
                {
                    await PopupNavigation.Instance.PushAsync(new WarningPopup("La contraseña es requerido para iniciar la sesión"));
                }
            }
            else
            {
                await PopupNavigation.Instance.PushAsync(new WarningPopup("El nombre de usuario es requerido para iniciar la sesión"));

            }
            UserDialogs.Instance.HideLoading();
        }
    }
}
