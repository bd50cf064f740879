/*
 * Shows a popup listing the closure attachments for a manifest number. The constructor starts the
 * query without waiting for it. Results are bound to the list, or a message is shown when none
 * come back. On an error, the exception is sent to crash tracking tagged with the user name and
 * shown in an error popup, and a page is popped from the main navigation stack.
 */
using Xamarin.Forms.Xaml;

namespace MelnoBex.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DetalleCierreCumplidoGDPopup : Rg.Plugins.Popup.Pages.PopupPage
    {
        public DetalleCierreCumplidoGDPopup(string manifiesto)
        {
            InitializeComponent();
            // ConsultaDetalle is async void, so the constructor returns before the data arrives
            // and the list fills in later.
            ConsultaDetalle(manifiesto);
        }

        private async void ConsultaDetalle(string numeroManifiesto)
        {
            // The finally block hides this loading indicator on both success and failure.
            Acr.UserDialogs.UserDialogs.Instance.ShowLoading("Consultando");

            try
            {
                var apiService = new Services.Dinamicos.FormularioDinamicoService();

                var response = await apiService.SeleccionarCierreCumplidoAdjuntosGDPorNumeroManifiesto(numeroManifiesto);

                if (response != null && response.Count > 0)
                {
                    lvCierreCumplido.ItemsSource = response;
                }

                // An empty result leaves ItemsSource unset and shows lbMensaje instead.
                if(response.Count == 0)
                {
                    lbMensaje.IsVisible = true;
                }
            }
            catch (System.Exception ex)
            {
                var properties = new System.Collections.Generic.Dictionary<string, string>
                {
                    {"Usuario", GlobalSettings.UserName }
                };

                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, properties);
                //MODALERRORCATCH
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new Popups.NotificacionesApp.ErrorPopup("Solicitud fallida por favor intenta más tarde. Detalle del error: " + ex.Message));
                // This pops the main page's navigation stack, which is separate from the popup
                // stack used by PushAsync above.
                await Xamarin.Forms.Application.Current.MainPage.Navigation.PopAsync();
            }
            finally
            {
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// Closes by popping the topmost page off the popup stack.
        /// </summary>
        private async void OnClose(object sender, System.EventArgs e)
        {
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync();
        }
    }
}
