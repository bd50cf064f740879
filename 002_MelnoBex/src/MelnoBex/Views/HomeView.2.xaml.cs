using System;
using MelnoBex.Helpers;
using MelnoBex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MelnoBex.Services;
using MelnoBex.Services.Impl;
using Xamarin.Essentials;
using DocuWare.RestClient;
using Acr.UserDialogs;
using DocuWare.Platform.ServerClient.Query;
using MelnoBex.Models;
using MelnoBex.Helpers.Parameters;
using HtmlAgilityPack;
using System.Net.Http;
using DocuWare.Platform.ServerClient;
using Android.Content;
using Environment = System.Environment;
using static Android.Provider.Settings;
using Android.Net;
using System.Security.Cryptography.X509Certificates;
using DocuWare.Shared.Model;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Newtonsoft.Json;
using MelnoBex.Utils;
using MelnoBex.Utils.Impl;
using System.Security.AccessControl;

namespace MelnoBex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomeView : ContentPage
    {
        [Obsolete]
        public HomeView()
        {
            InitializeComponent();
        }

        private void btnJornada_Clicked(object sender, EventArgs e)
        {
            HomeViewModel model = new HomeViewModel();
            model.HomeButton_Clicked();
        }

        private void Button_Clicked_Notificacion(object sender, EventArgs e)
        {
            HomeViewModel model = new HomeViewModel();
            model.Notificaciones();
        }

        void ImageButton_Clicked_Menu(object sender, EventArgs e)
        {
            HomeViewModel model = new HomeViewModel();
            model.MenuLateral();
        }

        private void Button_Clicked_Historial(object sender, EventArgs e)
        {
            HomeViewModel model = new HomeViewModel();
            model.OpenJornDateDetail();
        }

        private void canvasView_PaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            var surface = e.Surface;

            // Use canvas to draw directly onto the surface
            var canvas = surface.Canvas;

            // Clear the background color
            canvas.Clear(SKColors.White);
        }
    }
}
