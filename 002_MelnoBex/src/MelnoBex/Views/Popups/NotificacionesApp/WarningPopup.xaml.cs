/*
 * Shows a warning popup with an optional message and can dismiss itself. The constructor fills the
 * message and, when asked, starts a three-second timer that removes this page from the popup stack
 * if it is still there.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelnoBex.Views.Popups.NotificacionesApp
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WarningPopup : Rg.Plugins.Popup.Pages.PopupPage
	{
		public WarningPopup (string mensaje=null, bool ocultarNotificacion=false)
		{
			InitializeComponent ();
            MensajeWarningPopup(mensaje);
            if (ocultarNotificacion)
            {
                // Not awaited, so the constructor returns at once while the delay runs.
                HidePopup();
            }
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();   
        }

        async void OnClose(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.PopAsync(true);
        }

        void MensajeWarningPopup(string mensajeWarning)
        {
            // A null message leaves the label's XAML text unchanged.
            if (mensajeWarning != null)
            {
                spanMensajeWarning.Text = mensajeWarning;
            }
        }

        async void HidePopup()
        {
            await Task.Delay(3000);

            // Skips removal if the page already left the stack, for example after OnClose popped
            // it.
            if (PopupNavigation.Instance.PopupStack.Contains(this))
            {
                await PopupNavigation.Instance.RemovePageAsync(this, true);
            }
        }
    }
}
