/*
 * Shows an error popup whose span text is replaced by a caller's message when one is given;
 * closing it pops the topmost popup off the popup navigation stack.
 */
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelnoBex.Views.Popups.NotificacionesApp
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ErrorPopup : Rg.Plugins.Popup.Pages.PopupPage
    {
        public ErrorPopup(string mensaje = null)
        {
            InitializeComponent();
            // Runs after InitializeComponent, which creates spanMensajeError.
            MensajeErrorPopup(mensaje);
        }
        private async void OnClose(object sender, EventArgs e)
        {
            // The true argument animates the removal.
            await PopupNavigation.Instance.PopAsync(true);
        }

        private void MensajeErrorPopup(string mensajeError)
        {
            // With a null message the span keeps the text InitializeComponent gave it.
            if (mensajeError != null)
            {
                spanMensajeError.Text = mensajeError;
            }
        }
    }
}
