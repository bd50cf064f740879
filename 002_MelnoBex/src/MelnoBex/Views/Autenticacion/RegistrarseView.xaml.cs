/*
 * Code-behind that loads the compiled XAML page and binds it to a new RegistrarseViewModel, one
 * per page instance.
 */
using MelnoBex.ViewModels.Autenticacion;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelnoBex.Views.Autenticacion
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RegistrarseView : ContentPage
    {
        public RegistrarseView()
        {
            InitializeComponent();
            BindingContext = new RegistrarseViewModel();
        }
    }
}
