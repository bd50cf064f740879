using System;
using MelnoBex.Helpers;
using MelnoBex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MelnoBex.Services;
using Xamarin.Essentials;
using DocuWare.RestClient;
using Acr.UserDialogs;
using DocuWare.Platform.ServerClient.Query;
using MelnoBex.Models;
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
using System.Security.AccessControl;

namespace MelnoBex.Views
{
    public partial class HomeView : ContentPage
    {
    }
}
