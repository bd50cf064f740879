/*
 * Collects the sign-up form fields and sends them together as one UsuarioRegistrarse to the
 * authentication service's Registrar method. Each property raises a change notification when set,
 * so a bound view can show the current values. Signup passes the fields on as they stand, with no
 * checks on this side, so whether a value is accepted is decided by the service. On success the
 * string the service returns becomes the popup text and the page is popped. On failure the
 * exception is tracked and its message shown. The loading indicator is hidden in the finally block
 * on both paths.
 */
using MelnoBex.ViewModels.Base;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Acr.UserDialogs;
using MelnoBex.Models.Autenticacion;
using MelnoBex.Services.Autenticacion;
using MelnoBex.Views.Popups.NotificacionesApp;
using Microsoft.AppCenter.Crashes;
using Rg.Plugins.Popup.Services;

namespace MelnoBex.ViewModels.Autenticacion
{
    partial class RegistrarseViewModel : BaseViewModel
    {
        string _correoUsuario;
        string _nombreUsuario;
        /// <summary>
        /// Holds an int, so it stays 0 until the view sets it, and that 0 is sent unchanged if the
        /// user never fills it in.
        /// </summary>
        int _numeroIdentificacion;
        string _contraseñaUsuario;
        string _telefonoCelular;

        string _sexo;
        public string CorreoUsuario
        {
            get => _correoUsuario;
            set
            {
                _correoUsuario = value;
                OnPropertyChanged(nameof(CorreoUsuario));
            }
        }
        public string NombreUsuario
        {
            get => _nombreUsuario;
            set
            {
                _nombreUsuario = value;
                OnPropertyChanged(nameof(NombreUsuario));
            }
        }
        public int NumeroIdentificacion
        {
            get => _numeroIdentificacion;
            set
            {
                _numeroIdentificacion = value;
                OnPropertyChanged(nameof(NumeroIdentificacion));
            }
        }
        public string ContraseñaUsuario
        {
            get => _contraseñaUsuario;
            set
            {
                _contraseñaUsuario = value;
                OnPropertyChanged(nameof(ContraseñaUsuario));
            }
        }
        public string TelefonoCelular
        {
            get => _telefonoCelular;
            set
            {
                _telefonoCelular = value;
                OnPropertyChanged(nameof(TelefonoCelular));
            }
        }
        public string Sexo
        {
            get => _sexo;
            set
            {
                _sexo = value;
                OnPropertyChanged(nameof(Sexo));
            }
        }
        public IAsyncCommand SignupCommand { get; }

        /// <summary>
        /// Unlike the other view models, no service is resolved here; Signup looks up
        /// IAutenticacionService each time it runs.
        /// </summary>
        public RegistrarseViewModel()
        {
            SignupCommand = new AsyncCommand(Signup);
        }

        private async Task Signup()
        {
            UserDialogs.Instance.ShowLoading("Registrando...");
            try
            {
                // The service returns a string, and that string is used directly as the success
                // message.
                var respuesta = await DependencyService.Get<IAutenticacionService>().Registrar(new UsuarioRegistrarse
                {
                    CorreoUsuario = _correoUsuario,
                    NombreUsuario = _nombreUsuario,
                    NumeroIdentificacion = _numeroIdentificacion,
                    ContraseñaUsuario = _contraseñaUsuario,
                    TelefonoCelular = _telefonoCelular,
                    Sexo = _sexo
                });
                await PopupNavigation.Instance.PushAsync(new SuccessPopup(respuesta));
                // Pops the registration page off the main navigation stack once the user has
                // closed the success popup or it has been pushed.
                await Application.Current.MainPage.Navigation.PopAsync();
            }
            catch (Exception ex)
            {
                // The error is tagged with the user name typed in the form, because no logged-in
                // user exists yet.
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
