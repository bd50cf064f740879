/*
 * Handles password recovery for a single user name. RecuperarCommand runs Recuperar, which rejects
 * an empty name before any loading indicator appears. It then asks the authentication service to
 * recover the password. A true result shows a success popup and pops the current page. A false
 * result shows a warning that names the user. Exceptions are reported to App Center Crashes and
 * shown as an error popup, and the finally block always hides the loading indicator.
 */
using MelnoBex.Views.Popups.NotificacionesApp;
using Rg.Plugins.Popup.Services;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Acr.UserDialogs;
using MelnoBex.Services.Autenticacion;
using MelnoBex.ViewModels.Base;
using Microsoft.AppCenter.Crashes;

namespace MelnoBex.ViewModels.Autenticacion
{
    public class RecuperarContrasenhaViewModel : BaseViewModel
    {
        private string _nombreUsuario;
        private readonly IAutenticacionService _authService;

        public string NombreUsuario
        {
            get => _nombreUsuario;
            set
            {
                _nombreUsuario = value;
                OnPropertyChanged(nameof(NombreUsuario));
            }
        }
        public IAsyncCommand RecuperarCommand { get; }

        public RecuperarContrasenhaViewModel()
        {
            _authService = DependencyService.Get<IAutenticacionService>();
            RecuperarCommand = new AsyncCommand(Recuperar);
        }

        private async Task Recuperar()
        {
            // This check runs before ShowLoading, so the early return never leaves a loading
            // indicator on screen.
            if (string.IsNullOrEmpty(_nombreUsuario))
            {
                await PopupNavigation.Instance.PushAsync(new WarningPopup("El nombre de usuario es requerido para recuperar la cuenta"));
                return;
            }
            UserDialogs.Instance.ShowLoading("Consultando");
            try
            {
                // The service answers with a bool. Only true counts as success; false is a handled
                // outcome, not an exception.
                if (await _authService.RecuperarClave(_nombreUsuario))
                {
                    await PopupNavigation.Instance.PushAsync(new SuccessPopup("Se enviaron las instrucciones para recuperar la cuenta"));
                    // Returns to the previous page on the main navigation stack, which assumes
                    // this page was pushed onto it.
                    await Application.Current.MainPage.Navigation.PopAsync();
                }
                else
                {
                    await PopupNavigation.Instance.PushAsync(new WarningPopup("No fue posible recuperar la cuenta del usuario " + _nombreUsuario));
                }
            }
            catch (Exception ex)
            {
                // The error is tagged with the name typed on this screen, because no session
                // exists yet.
                Crashes.TrackError(ex, new Dictionary<string, string> { { "Usuario", _nombreUsuario } });
                await PopupNavigation.Instance.PushAsync(new ErrorPopup("Detalle de error: " + ex.Message));
            }
            finally
            {
                UserDialogs.Instance.HideLoading();
            }
        }
    }
}
