using Acr.UserDialogs;
using MelnoBex.Core;
using MelnoBex.GNVModel;
using MelnoBex.GNVModel.DAL;
using MelnoBex.Helpers;
using MelnoBex.Models;
using MelnoBex.Resources;
using MelnoBex.ViewModels;
using MelnoBex.Views.Processes;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static Android.Views.Menu;

namespace MelnoBex.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DetalleGastosViajeGDPopup : PopupPage
    {
    }
}
