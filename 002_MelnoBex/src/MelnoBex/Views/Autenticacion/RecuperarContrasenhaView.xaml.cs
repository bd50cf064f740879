/*
 * Code-behind that only loads the compiled XAML page; it sets no binding context here.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelnoBex.Views.Autenticacion
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RecuperarContrasenhaView : ContentPage
    {
        public RecuperarContrasenhaView()
        {
            InitializeComponent();
        }
    }
}
