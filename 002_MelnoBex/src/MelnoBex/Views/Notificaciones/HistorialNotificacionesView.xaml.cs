/*
 * Loads the current user's notifications each time the page appears, with a loading dialog shown
 * around the call. On success it binds the list and shows the empty label for a null or empty
 * result. On failure it logs to App Center Crashes with the user name and shows an error popup
 * carrying the exception message. The finally block hides the dialog on both paths.
 */
using System;
using System.Collections.Generic;
using Acr.UserDialogs;
using MelnoBex.Views.Popups.NotificacionesApp;
using Microsoft.AppCenter.Crashes;
using Rg.Plugins.Popup.Services;
using MelnoBex.Services.Operaciones;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelnoBex.Views.Notificaciones
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HistorialNotificacionesView : ContentPage
    {
        public HistorialNotificacionesView()
        {
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            UserDialogs.Instance.ShowLoading("Consultando");
            try
            {
                var notificaciones = await DependencyService.Get<INotificacionService>().ObtenerNotificacionesUsuarioActual();
                lvNotificaciones.ItemsSource = notificaciones;
                lbMensaje.IsVisible = notificaciones == null || notificaciones.Count == 0;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex, new Dictionary<string, string> { { "Usuario", GlobalSettings.UserName } });
                // The popup push is awaited inside the catch, so the loading dialog stays until it
                // completes and the finally block runs.
                await PopupNavigation.Instance.PushAsync(new ErrorPopup("Solicitud fallida por favor intenta más tarde. Mensaje: " + ex.Message));
            }
            finally
            {
                UserDialogs.Instance.HideLoading();
            }
        }
    }
}
