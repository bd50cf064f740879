using Acr.UserDialogs;
using MelnoBex.Helpers;
using MelnoBex.Models;
using MelnoBex.Resources;
using MelnoBex.ViewModels;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static Android.Views.Menu;

namespace MelnoBex.Views.Popups
{
    public partial class DetalleGastosViajeGDPopup : PopupPage
    {
    }
}
