/*
 * Xamarin.Forms page that gets a network helper when built, resets its start-date picker whenever
 * it is shown, and removes itself from the navigation stack from its menu button.
 */
using MelnoBex.Services.Network;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelnoBex.Views.Logistica
{
    public partial class ExtractoView : ContentPage
    {
        private readonly INetworkHelper _networkHelper;
        public ExtractoView()
        {
            InitializeComponent();
            _networkHelper = DependencyService.Get<INetworkHelper>();
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // This runs on every appearance, so any date picked earlier is overwritten; for
            // example, any day in March gives March 1 of the current year.
            dtFechaInicial.Date = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 01);
        }
        private async void btnConsultarExtracto(object sender, EventArgs e)
        {

        }
        private async void ImageButton_Clicked_Menu_Form(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }
    }
}
