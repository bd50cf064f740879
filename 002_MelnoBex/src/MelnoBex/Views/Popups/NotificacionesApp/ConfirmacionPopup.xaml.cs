/*
 * Shows a confirmation popup with a message and two button labels. Accepting awaits a
 * Navigation.PopAsync call and then closes the popup, while cancelling or closing only dismisses
 * the popup.
 */
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelnoBex.Views.Popups.NotificacionesApp
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConfirmacionPopup : PopupPage
    {
        public ConfirmacionPopup(string mensaje, string aceptar, string cancelar)
        {
            InitializeComponent();
            // This runs after InitializeComponent, because the named controls it fills are created
            // there.
            MensajeConfirmacionPopup(mensaje, aceptar, cancelar);
        }

        private async void OnClose(object sender, EventArgs e)
        {
            // Close the current popup
            await PopupNavigation.Instance.PopAsync(true);
        }

        private void MensajeConfirmacionPopup(string mensajeConfirmacion, string botonAceptar, string botonCancelar)
        {
            // With a null message nothing is assigned, so the span and both buttons keep the text
            // set in the XAML.
            if (mensajeConfirmacion != null)
            {
                spanMensajeConfirmacion.Text = mensajeConfirmacion;
                // Labels are shown upper-cased, so "aceptar" becomes "ACEPTAR".
                btnAceptarPopup.Text = botonAceptar.ToUpper();
                btnCancelarPopup.Text = botonCancelar.ToUpper();

            }
        }

        private async void btnAceptarPopup_Clicked(object sender, EventArgs e)
        {
            // The navigation pop is awaited before the popup is closed.
            await Navigation.PopAsync();
            await PopupNavigation.Instance.PopAsync(true);
        }

        private async void btnCancelarPopup_Clicked(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.PopAsync(true);
        }
    }
}
