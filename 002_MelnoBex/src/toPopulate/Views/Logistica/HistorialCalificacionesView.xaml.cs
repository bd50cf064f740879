using Acr.UserDialogs;
using Jurassic.Library;
using MelnoBex.Models;
using MelnoBex.Models.Local;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelnoBex.Views.Logistica
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HistorialCalificacionesView : ContentPage
    {
    }
}
