/*
 * Shows a popup with the expense details for one manifest. The constructor builds the UI, then
 * starts an asynchronous query that fills the two labels from secure storage and a service lookup,
 * then binds the attached expenses or reveals an empty-state message. On failure the error is
 * reported with the user name, the top popup is closed and an error popup is shown instead.
 */
using MelnoBex.Services.Common;
using MelnoBex.Services.Dinamicos;
using Microsoft.AppCenter.Crashes;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelnoBex.Views.Popups
{
    public partial class DetalleGastosViajeGDPopup : PopupPage
    {
        private readonly ISecureStorageService _secureStorageService;
        public DetalleGastosViajeGDPopup(string manifiesto)
        {
            InitializeComponent();
            _secureStorageService = DependencyService.Get<ISecureStorageService>();
            // Fire-and-forget call to an async void method, so the constructor returns before any
            // data arrives; exceptions are handled inside the method.
            ConsultaDetalleGastosViaje(manifiesto);
        }

        private async void ConsultaDetalleGastosViaje(string numManifiesto)
        {
            Acr.UserDialogs.UserDialogs.Instance.ShowLoading("Consultando");
            try
            {
                var formularioBLL = new FormularioDinamicoService();
                var valorGirado = await _secureStorageService.GetAsync("valorGirado");

                var valorReanticipo = await formularioBLL.SeleccionarReanticiposPorManifiesto(numManifiesto);

                lblAnticipos.Text = valorGirado;
                // If the lookup returns null, this dereference throws and control goes to the
                // catch block, which closes the popup.
                lblReanticipos.Text = valorReanticipo.ValorReanticipo.ToString();

                var gastosService = new FormularioDinamicoService();

                var gastos = await gastosService.SeleccionarGastosViajesAdjuntosGDPorManifiesto(numManifiesto);

                if (gastos != null && gastos.Count > 0)
                {
                    // A null or empty result leaves the list unbound, so only the message label
                    // below is shown.
                    lvGastosViaje.ItemsSource = gastos;
                }
                else
                {
                    if (gastos == null || gastos.Count == 0)
                        lbMensaje.IsVisible = true;
                }

            }
            catch (Exception ex)
            {
                var parameters = new Dictionary<string, string> {
                                { "Usuario", GlobalSettings.UserName }
                                };

                Crashes.TrackError(ex, parameters);
                // Removes the popup on top of the stack, expected to be this one, before the error
                // popup replaces it.
                await PopupNavigation.Instance.PopAsync();
                await PopupNavigation.Instance.PushAsync(new NotificacionesApp.ErrorPopup($"Solicitud fallida por favor intenta más tarde. Mensaje: { ex.Message }"), true);
            }
            finally
            {
                // Runs on both the success and the failure path, so the loading overlay shown at
                // the start is always dismissed.
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
            }

        }
    }
}
