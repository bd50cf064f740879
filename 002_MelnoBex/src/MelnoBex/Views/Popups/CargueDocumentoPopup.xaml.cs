/*
 * Shows a delivery's client name, customer document and vehicle plate in a popup, filled from the
 * list passed to the constructor. A loading indicator covers the fill, and any failure is reported
 * to App Center with the user name before an error popup is shown.
 */
using MelnoBex.Models.Operaciones;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using Acr.UserDialogs;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelnoBex.Views.Popups
{   
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CargueDocumentoPopup : PopupPage
    {
        public CargueDocumentoPopup(List<RemesasPorNumeroEntrega> data)
        {
            // Must run first, since it creates the labels that MostrarDatosEntrega writes to.
            InitializeComponent();
            MostrarDatosEntrega(data);

        }

        private async void OnClose(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.PopAsync();           
        }

        private async void MostrarDatosEntrega(List<RemesasPorNumeroEntrega> datos)
        {

            UserDialogs.Instance.ShowLoading("Consultando");
            try
            {
                // Each item overwrites the same three labels, so the last item's values remain. An
                // empty list leaves the labels as the XAML set them.
                foreach (var remesa in datos)
                {
                    lblCliente.Text = remesa.NombreCliente;
                    lblPedido.Text = remesa.DocumentoCliente;
                    lblPlaca.Text = remesa.PlacaVehiculo;
                }
            }
            catch (Exception c)
            {
                // Tags the tracked error with GlobalSettings.UserName.
                var properties = new Dictionary<string, string> { { "Usuario", GlobalSettings.UserName } };
                Crashes.TrackError(c, properties);

                await PopupNavigation.Instance.PushAsync(new NotificacionesApp.ErrorPopup("Solicitud fallida por favor intenta más tarde. Mensaje: " + c.Message));
                await PopupNavigation.Instance.PopAsync();
            }
            finally
            {
                // Runs in finally, so the loading indicator is hidden on both success and failure.
                UserDialogs.Instance.HideLoading();
            }
        }
    }
}
