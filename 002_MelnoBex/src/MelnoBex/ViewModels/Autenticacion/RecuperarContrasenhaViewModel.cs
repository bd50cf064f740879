using MelnoBex.Views.Popups.NotificacionesApp;
using Rg.Plugins.Popup.Services;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;

namespace MelnoBex.ViewModels.Autenticacion
{
    public class RecuperarContrasenhaViewModel
    {
        public RecuperarContrasenhaViewModel()
        {

        }
         
    }
}
