/*
 * Shows a success popup with an optional message and dismisses it automatically after four seconds
 * when the message is null or at most 60 characters; longer messages stay open until OnClose pops
 * the page.
 */
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace MelnoBex.Views.Popups.NotificacionesApp
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SuccessPopup : PopupPage
    {
        public SuccessPopup(string mensaje = null)
        {
            InitializeComponent();
            MensajeSuccessPopup(mensaje);
            // For example, a 45-character message auto-closes, while an 80-character one waits for
            // the user.
            if (mensaje == null || (mensaje != null && mensaje.Length <= 60)) 
            {
                HidePopup();
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        async void OnClose(System.Object sender, System.EventArgs e)
        {
            await PopupNavigation.Instance.PopAsync();
        }

        /// <summary>
        /// Fire-and-forget, so the constructor returns before the delay ends.
        /// </summary>
        async void HidePopup()
        {
            await Task.Delay(4000);
            // Skips removal if the popup was already closed during the delay.
            if (PopupNavigation.Instance.PopupStack.Contains(this))
            {
                await PopupNavigation.Instance.RemovePageAsync(this);
            }
        }

        void MensajeSuccessPopup(string mensajeSuccess)
        {
            // A null message leaves the span's text as set in XAML.
            if(mensajeSuccess != null)
            {
                spanMensajeSuccess.Text = mensajeSuccess;
            }
        }
    }
}
