/*
 * Builds the travel extract page in code: two date pickers, a search frame whose button and tap
 * both call btEnviar_Clicked, and a list rendered by CreateExtractoTemplate.
 */
using MelnoBex.Converters;
using Rg.Plugins.Popup.Extensions;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelnoBex.Views.Logistica
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ExtractoView : ContentPage
    {
        /// <summary>
        /// Null until InitializeComponent runs.
        /// </summary>
        private DatePicker dtFechaInicial;
        private DatePicker dtFechaFinal;
        private ListView lvExtractos;

        private static Color ResourceColor(string key)
        {
            // The cast fails unless the key holds a Color.
            return (Color)Application.Current.Resources[key];
        }

        private void InitializeComponent()
        {
            Visual = VisualMarker.Material;
            this.SetAppThemeColor(BackgroundColorProperty, ResourceColor("LightPrimaryColor"), ResourceColor("DarkPrimaryColor"));
            NavigationPage.SetHasNavigationBar(this, false);

            var labelStyle = new Style(typeof(Label));
            labelStyle.Setters.Add(new Setter { Property = Label.FontFamilyProperty, Value = "ProximaNova_Regular" });
            labelStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 20d });
            Resources.Add(labelStyle);

            var buttonStyle = new Style(typeof(Button));
            buttonStyle.Setters.Add(new Setter { Property = Button.FontFamilyProperty, Value = "ProximaNova_Regular" });
            Resources.Add(buttonStyle);

            var converters = new ResourceDictionary();
            converters.Add("colorDiferenciaExtractoConverter", new ColorDiferenciaExtractoConverter());
            Resources.MergedDictionaries.Add(converters);

            // Header
            var menuIcon = new FontImageSource
            {
                Glyph = "\U000F004D",
                FontFamily = "MaterialDesignIcons",
                Size = 38
            };
            menuIcon.SetAppThemeColor(FontImageSource.ColorProperty, ResourceColor("BackgroundColorPrimary"), ResourceColor("LightTertiaryColor"));

            var menuImage = new Image
            {
                Margin = new Thickness(5, 0, 10, 0),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                Source = menuIcon
            };
            var menuTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            menuTap.Tapped += ImageButton_Clicked_Menu_Form;
            menuImage.GestureRecognizers.Add(menuTap);

            var titleLabel = new Label
            {
                Text = "Extactos Viajes",
                FontFamily = "ProximaNova_Bold",
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(0, 0, 0, 0)
            };
            titleLabel.SetAppThemeColor(Label.TextColorProperty, ResourceColor("DarkPrimaryColor"), ResourceColor("LightTertiaryColor"));

            var logoImage = new Image
            {
                Source = ImageSource.FromFile("@dragable/ixvanor_logo2"),
                Margin = new Thickness(0, 0, 20, 0),
                WidthRequest = 70,
                HeightRequest = 70,
                HorizontalOptions = LayoutOptions.EndAndExpand
            };

            var headerRow = new StackLayout { Orientation = StackOrientation.Horizontal };
            headerRow.Children.Add(menuImage);
            headerRow.Children.Add(titleLabel);
            headerRow.Children.Add(logoImage);

            var headerFrame = new Frame
            {
                HeightRequest = 50,
                HasShadow = true,
                Margin = new Thickness(0, 0, 0, 20),
                Padding = new Thickness(0),
                CornerRadius = 0,
                Content = headerRow
            };
            headerFrame.SetAppThemeColor(Frame.BorderColorProperty, ResourceColor("LightPrimaryColor"), ResourceColor("DarkPrimaryColor"));

            var headerLayout = new StackLayout();
            headerLayout.Children.Add(headerFrame);

            // Date filters
            var startLabel = new Label
            {
                Text = "Fecha Inicial",
                TextColor = ResourceColor("FontColorSecondary"),
                FontFamily = "ProximaNova_Bold"
            };

            dtFechaInicial = new DatePicker { Format = "dd/MM/yyyy", StyleId = "dtFechaInicial" };
            dtFechaInicial.SetAppThemeColor(BackgroundColorProperty, ResourceColor("BackgroundColorSecondary"), ResourceColor("Black"));
            dtFechaInicial.SetAppThemeColor(DatePicker.TextColorProperty, ResourceColor("DarkPrimaryColor"), ResourceColor("LightTertiaryColor"));

            var endLabel = new Label
            {
                Text = "Fecha Final",
                Margin = new Thickness(0, 15, 0, 0),
                TextColor = ResourceColor("FontColorSecondary"),
                FontFamily = "ProximaNova_Bold"
            };

            dtFechaFinal = new DatePicker { Format = "dd/MM/yyyy", StyleId = "dtFechaFinal" };
            dtFechaFinal.SetAppThemeColor(BackgroundColorProperty, ResourceColor("BackgroundColorSecondary"), ResourceColor("Black"));
            dtFechaFinal.SetAppThemeColor(DatePicker.TextColorProperty, ResourceColor("DarkPrimaryColor"), ResourceColor("LightTertiaryColor"));

            // Search button
            var searchIcon = new FontImageSource
            {
                FontFamily = "MaterialDesignIcons",
                Glyph = "\U000F0349",
                Size = 44,
                Color = ResourceColor("FontColorSecondary")
            };

            var searchButton = new ImageButton
            {
                CornerRadius = 10,
                Margin = new Thickness(8, 8, 5, 8),
                Source = searchIcon
            };
            searchButton.SetAppThemeColor(BackgroundColorProperty, ResourceColor("LightPrimaryColor"), ResourceColor("DarkPrimaryColor"));
            searchButton.Clicked += btEnviar_Clicked;

            var searchText = new FormattedString();
            searchText.Spans.Add(new Span
            {
                Text = "Consultar \n",
                TextColor = ResourceColor("FontColorSecondary"),
                FontFamily = "ProximaNova_Bold",
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
            });
            searchText.Spans.Add(new Span
            {
                Text = "Descripcion",
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                FontFamily = "ProximaNova_Regular"
            });

            var searchLabel = new Label
            {
                LineBreakMode = LineBreakMode.WordWrap,
                Margin = new Thickness(0, 0, 0, 0),
                FormattedText = searchText
            };

            var searchTextLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            searchTextLayout.Children.Add(searchLabel);

            var arrowLabel = new Label
            {
                Text = "\U000F0142",
                FontFamily = "MaterialDesignIcons",
                TextColor = ResourceColor("BackgroundColorTertiary"),
                FontSize = 45
            };

            var arrowLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            arrowLayout.Children.Add(arrowLabel);

            var searchRow = new StackLayout { Orientation = StackOrientation.Horizontal };
            searchRow.Children.Add(searchButton);
            searchRow.Children.Add(searchTextLayout);
            searchRow.Children.Add(arrowLayout);

            var searchFrame = new Frame
            {
                HasShadow = true,
                Padding = new Thickness(0),
                Margin = new Thickness(0, 15, 0, 0),
                CornerRadius = 10,
                HeightRequest = 70,
                Content = searchRow
            };
            var searchTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            searchTap.Tapped += btEnviar_Clicked;
            searchFrame.GestureRecognizers.Add(searchTap);

            // Results
            lvExtractos = new ListView
            {
                HasUnevenRows = true,
                StyleId = "lvExtractos"
            };
            lvExtractos.ItemTemplate = CreateExtractoTemplate();

            var resultsLayout = new StackLayout
            {
                Margin = new Thickness(0, 10, 0, 0),
                Spacing = 20,
                Padding = new Thickness(0)
            };
            resultsLayout.Children.Add(lvExtractos);

            var bodyLayout = new StackLayout { Margin = new Thickness(20, 0, 20, 0) };
            bodyLayout.Children.Add(startLabel);
            bodyLayout.Children.Add(dtFechaInicial);
            bodyLayout.Children.Add(endLabel);
            bodyLayout.Children.Add(dtFechaFinal);
            bodyLayout.Children.Add(searchFrame);
            bodyLayout.Children.Add(resultsLayout);

            var mainLayout = new StackLayout
            {
                Padding = new Thickness(0),
                Margin = new Thickness(0),
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(mainLayout, 0);
            mainLayout.Children.Add(headerLayout);
            mainLayout.Children.Add(bodyLayout);

            var grid = new Grid();
            grid.Children.Add(mainLayout);

            Content = grid;
        }
    }
}
