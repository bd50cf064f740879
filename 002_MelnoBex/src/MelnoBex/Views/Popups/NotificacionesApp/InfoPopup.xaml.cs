/*
 * Shows a popup with an optional message and lets the user dismiss it. The constructor builds the
 * XAML controls, then puts the message into the span, and the close handler removes the topmost
 * popup with animation.
 */
using System;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelnoBex.Views.Popups.NotificacionesApp
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InfoPopup : Rg.Plugins.Popup.Pages.PopupPage
    {
        public InfoPopup(string mensaje = null)
        {
            InitializeComponent();
            // This runs after InitializeComponent because spanMensajeInfo only exists once the
            // XAML has loaded.
            MensajeInfoPopup(mensaje);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        // Closes the popup
        async void OnClose(System.Object sender, System.EventArgs e)
        {
            await PopupNavigation.Instance.PopAsync(true);
        }

        // Shows the given message in the popup
        void MensajeInfoPopup(string mensajeInfo)
        {
            // A null message keeps whatever text the XAML gives the span.
            if (mensajeInfo != null)
            {
                spanMensajeInfo.Text = mensajeInfo;
            }
        }
    }
}
