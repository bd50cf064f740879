/*
 * Builds a popup, anchored to the bottom of the screen, entirely in code. It has a header with a
 * title and a tappable close icon, two colored rows for totals, a hidden no-records label and a
 * list of travel expenses. InitializeComponent creates the four label and list fields, so it must
 * run before anything reads them. The amount labels start with no text.
 */
using Rg.Plugins.Popup.Pages;
using Plugin.StoreInfo;
using MelnoBex.Models;
using MelnoBex.Resources.Fonts;
using MelnoBex.ViewModels;
using System;
using Acr.UserDialogs;
using Microsoft.AppCenter.Analytics;

using System.ComponentModel.DataAnnotations;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Net.Http.Headers;
using System.Net.Http;
using MelnoBex.Services;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Enums;

namespace MelnoBex.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DetalleGastosViajeGDPopup : PopupPage
    {
        private Label lblAnticipos;
        private Label lblReanticipos;
        private Label lbMensaje;
        private ListView lvGastosViaje;

        public DetalleGastosViajeGDPopup ()
		{
			InitializeComponent ();
            
		}

        /// <summary>
        /// Removes the topmost popup from the navigation stack. It is wired to the close icon's
        /// single-tap gesture.
        /// </summary>
        async void OnClose(object sender, EventArgs e)
        {
            await Navigation.PopPopupAsync();

        }

        private void InitializeComponent()
        {
            Visual = VisualMarker.Material;

            Resources.Add(new Style(typeof(Label))
            {
                Setters = { new Setter { Property = Label.FontFamilyProperty, Value = "ProximaNova_Bold" } }
            });
            Resources.Add(new Style(typeof(Button))
            {
                Setters = { new Setter { Property = Button.FontFamilyProperty, Value = "ProximaNova_Regular" } }
            });

            Animation = new ScaleAnimation
            {
                DurationIn = 400,
                DurationOut = 800,
                EasingIn = Easing.BounceIn,
                EasingOut = Easing.CubicOut,
                HasBackgroundAnimation = true,
                PositionIn = MoveAnimationOptions.Bottom,
                PositionOut = MoveAnimationOptions.Bottom,
                ScaleIn = 1.2,
                ScaleOut = 0.8
            };

            var titulo = new Label
            {
                Text = "Detalle Envio Documentos",
                FontSize = 20,
                FontFamily = "ProximaNova_Regular",
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(50, 10, 0, 0)
            };

            var cerrar = new Image
            {
                Margin = new Thickness(0, 10, -10, 0),
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                Source = new FontImageSource
                {
                    Glyph = MaterialDesignIcons.Close,
                    FontFamily = "MaterialDesignIcons",
                    Size = 38,
                    Color = RecursoColor("BackgroundColorPrimary")
                }
            };
            var tapCerrar = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            tapCerrar.Tapped += OnClose;
            cerrar.GestureRecognizers.Add(tapCerrar);

            var encabezado = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(0, 0, 0, 20),
                Children = { titulo, cerrar }
            };

            lblAnticipos = CrearEtiqueta(null);
            lblReanticipos = CrearEtiqueta(null);

            var filaAnticipos = CrearFilaTotal(RecursoColor("BackgroundColorPrimary"), new Thickness(-20, 0, -20, 0), lblAnticipos, "Anticipos");
            var filaReanticipos = CrearFilaTotal(Color.Gray, new Thickness(-20, -5, -20, 0), lblReanticipos, "Total Reanticipos App");

            lbMensaje = new Label
            {
                Text = "No se encontraron registros",
                IsVisible = false,
                HorizontalOptions = LayoutOptions.Center,
                FontSize = 15,
                FontFamily = "ProximaNova_Bold"
            };
            lbMensaje.SetAppThemeColor(Label.TextColorProperty, RecursoColor("DarkPrimaryColor"), RecursoColor("LightTertiaryColor"));

            lvGastosViaje = new ListView
            {
                HasUnevenRows = true,
                SelectionMode = ListViewSelectionMode.None,
                ItemTemplate = LoadDataTemplate()
            };

            var lista = new StackLayout
            {
                Margin = new Thickness(-20, -5, -20, 30),
                Children = { lbMensaje, lvGastosViaje }
            };

            var contenido = new StackLayout
            {
                Margin = 0,
                Children = { encabezado, filaAnticipos, filaReanticipos, lista }
            };

            var marco = new Frame
            {
                CornerRadius = 25,
                HeightRequest = 450,
                Margin = new Thickness(0, 0, 0, -65),
                Padding = new Thickness(20, 8, 20, 20),
                Content = new StackLayout
                {
                    Margin = 0,
                    Children = { contenido }
                }
            };

            Content = new StackLayout
            {
                VerticalOptions = LayoutOptions.EndAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Children = { marco }
            };
        }

        private static Color RecursoColor(string clave)
        {
            // Expects the key to exist in the application resources and to hold a Color; otherwise
            // the lookup or the cast fails.
            return (Color)Application.Current.Resources[clave];
        }

        private static Label CrearEtiqueta(string texto)
        {
            var etiqueta = new Label
            {
                Text = texto,
                FontSize = Device.GetNamedSize(NamedSize.Body, typeof(Label))
            };
            // The first color applies in the light theme and the second in the dark theme.
            etiqueta.SetAppThemeColor(Label.TextColorProperty, RecursoColor("DarkPrimaryColor"), RecursoColor("LightTertiaryColor"));
            return etiqueta;
        }

        private static StackLayout CrearFilaTotal(Color fondo, Thickness margen, Label monto, string descripcion)
        {
            var fila = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = 0,
                Margin = 0,
                HorizontalOptions = LayoutOptions.Center,
                Children = { CrearEtiqueta("$"), monto, CrearEtiqueta(descripcion) }
            };

            // Callers pass a horizontal margin of -20, which cancels the outer frame's 20-unit
            // side padding so the colored bar spans the popup's full width.
            return new StackLayout
            {
                Margin = margen,
                Children =
                {
                    new Frame
                    {
                        HeightRequest = 15,
                        BackgroundColor = fondo,
                        Content = fila
                    }
                }
            };
        }
    }
}
