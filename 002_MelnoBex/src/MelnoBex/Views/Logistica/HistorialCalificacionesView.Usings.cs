using Acr.UserDialogs;
using Jurassic.Library;
using MelnoBex.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelnoBex.Views.Logistica
{
    public partial class HistorialCalificacionesView : ContentPage
    {
    }
}
