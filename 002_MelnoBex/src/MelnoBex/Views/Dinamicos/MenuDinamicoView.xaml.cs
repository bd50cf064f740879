/*
 * Builds a page that shows a menu's entries as tappable cards, laid out in code rather than in
 * XAML. The constructor creates the view model from the menu id and creates bindings whose source
 * is that view model. It then caches the icon fields and reads the view model's menu list once to
 * build the layout. Each card's icon button and its tap gesture bind to the view model's
 * NavegarCommand and pass a tuple describing the entry. The back handler pops the navigation stack
 * and then swaps the application's main page for the root page built by the navigation service.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Acr.UserDialogs;
using MelnoBex.Models.Dinamicos;
using MelnoBex.Resources.Fonts;
using MelnoBex.Services.Common;
using MelnoBex.ViewModels.Dinamicos;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelnoBex.Views.Dinamicos
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuDinamicoView : ContentPage
    {
        /// <summary>
        /// Entries read from the view model's AppMenus by GetMenu; ArmarMenu builds one card per
        /// item.
        /// </summary>
        List<AppMenu> appMenus;
        /// <summary>
        /// Each binding takes the view model as its Source, so the labels follow the view model's
        /// properties rather than the page's.
        /// </summary>
        Binding menuBinding, numeroViajeBinding, rutaBinding;
        MaterialDesignIcons materialDesignIcons;
        /// <summary>
        /// Public fields of MaterialDesignIcons, filled by IniciarIconos; ObtenerCodigoIcono walks
        /// this array, so it must be filled before any card is built.
        /// </summary>
        FieldInfo[] iconos;
        private readonly INavigationService _navigationService;
        public MenuDinamicoView(int idMenu, string tituloMenu)
        {
            InitializeComponent();

            // Must be assigned before the bindings below, because each binding captures
            // BindingContext as its Source when it is created.
            BindingContext = new MenuDinamicoViewModel(idMenu);
            lblTitulo.Text = tituloMenu;

            appMenus = new List<AppMenu>();

            materialDesignIcons = new MaterialDesignIcons();

            numeroViajeBinding = new Binding("NumeroViaje") { Source = BindingContext };
            rutaBinding = new Binding("Ruta") { Source = BindingContext };
            menuBinding = new Binding("AppMenus") { Source = BindingContext };

            // The order matters: GetMenu leads to ObtenerCodigoIcono, which iterates iconos, so
            // the icons are loaded first.
            IniciarIconos();
            GetMenu();
            // Assigned after the menu is built; only the back handler uses it.
            _navigationService = App.NavigationService;
        }

        private void IniciarIconos()
        {
            iconos = typeof(MaterialDesignIcons).GetFields();
        }

        /// <summary>
        /// Compares the name against every field name and returns that field's value as text. If no
        /// field matches, including a null name, it returns the default glyph from the first line.
        /// </summary>
        private string ObtenerCodigoIcono(string nombreIcono)
        {
            string codigoIcono = "\U000F0020";
            foreach (FieldInfo f in iconos)
            {
                if (nombreIcono == f.Name)
                {
                   codigoIcono = f.GetValue(materialDesignIcons).ToString();
                }        
            }
            return codigoIcono;
        }

        /// <summary>
        /// Reads the menu list only once, during construction. Later changes to AppMenus show only
        /// if ArmarMenu is called again. With a null list nothing is built, and slContent keeps its
        /// XAML content.
        /// </summary>
        private void GetMenu()
        {
                UserDialogs.Instance.ShowLoading("Consultando");          

            // menuBinding is used here only to reach the view model held as its Source; it is
            // never attached to a control.
            MenuDinamicoViewModel viewModel = menuBinding.Source as MenuDinamicoViewModel;
            appMenus = viewModel.AppMenus;
            if (appMenus != null)
            {
                ArmarMenu();
            }            

            UserDialogs.Instance.HideLoading();
        }

        /// <summary>
        /// Clears slContent and rebuilds it: first an info block bound to NumeroViaje and Ruta,
        /// then a header label and the cards.
        /// </summary>
        public void ArmarMenu()
        {
            slContent.Children.Clear();

            StackLayout slInfo = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Fill,

                Margin = new Thickness(40,0,40,20),
            };

            Label lblNumeroViaje = new Label() {                FontSize=16, TextColor= Color.FromHex("234572")
            };
            lblNumeroViaje.SetBinding(Label.TextProperty, numeroViajeBinding);
            slInfo.Children.Add(lblNumeroViaje);

            Label lblRuta = new Label()
            {
               FontSize = 18,
               TextColor =  Color.FromHex("234572"), FontFamily="ProximaNova_Regular"
            };
            lblRuta.SetBinding(Label.TextProperty, rutaBinding);
            slInfo.Children.Add(lblRuta);


            slContent.Children.Add(slInfo);

            StackLayout slMenu = new StackLayout();
            // The first colour is used in the light theme and the second in the dark theme.
            slMenu.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.FromHex("f8f9f9"), Color.FromHex("#202020"));
            slMenu.Margin = new Thickness(20,0,20,0);
            slMenu.Children.Add(new Label { Text = "Eventos para reportar", Margin = new Thickness(20, 15, 20, 15), FontSize = 18, TextColor = Color.FromHex("#B8B8B8"), FontFamily = "ProximaNova_Bold" });
            // Cards follow list order; an empty list leaves only the header label.
            foreach (AppMenu menu in appMenus)
            {
                //Titulo y descripción del evento
                var formattedString = new FormattedString();
                formattedString.Spans.Add(new Span
                {
                    Text = menu.Nombre + "\n",
                    FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                     TextColor = Color.FromHex("234572"), FontFamily = "ProximaNova_Bold"
                });
                formattedString.Spans.Add(new Span
                {
                    Text = menu.Descripcion,
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                    TextColor = Color.Gray, FontFamily = "ProximaNova_Regular"
                });

                //Boton de navegación
                ImageButton ibtnIconocatalogo = new ImageButton
                {
                    Source = new FontImageSource
                    {
                        Glyph =ObtenerCodigoIcono(menu.Icono),FontFamily= "MaterialDesignIcons",Size=44, Color = Color.FromHex("#234572")
                    }
                };
                // Binds to NavegarCommand on the BindingContext as it is at build time.
                ibtnIconocatalogo.SetBinding(ImageButton.CommandProperty, new Binding("NavegarCommand", source: BindingContext));
                // Five values from the entry; the tap gesture below gets the same tuple, so the
                // icon and the rest of the card send the same parameter.
                ibtnIconocatalogo.CommandParameter = (menu.TipoTerminacion, menu.IdMenu, menu.Nombre, menu.IdEstadoTransicionActual,menu.RegistraOffline);
                ibtnIconocatalogo.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.WhiteSmoke, Color.FromHex("#202020"));
                ibtnIconocatalogo.Margin = new Thickness(8, 8, 5, 8);
                ibtnIconocatalogo.CornerRadius = 10;

                //Frame tipo boton con opcion a texto con formato
                Frame fbtn = new Frame
                {
                    HasShadow = true,Padding=0, CornerRadius=10,Margin=new Thickness(20,0,20,8),
                    Content = new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Children =
                        {
                            ibtnIconocatalogo,
                            new Label { FormattedText=formattedString,HorizontalOptions=LayoutOptions.Center,VerticalOptions=LayoutOptions.Center },
                            new Label { Text = "\U000F0142",TextColor = Color.FromHex("#ededed"),FontSize=45,FontFamily="MaterialDesignIcons",HorizontalOptions=LayoutOptions.EndAndExpand,VerticalOptions=LayoutOptions.Center}
                        }
                    }
                };

                fbtn.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.White, Color.FromHex("#181818"));
                TapGestureRecognizer tapBtn = new TapGestureRecognizer();
                tapBtn.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("NavegarCommand", source: BindingContext));
                tapBtn.CommandParameter = (menu.TipoTerminacion, menu.IdMenu, menu.Nombre, menu.IdEstadoTransicionActual, menu.RegistraOffline);
                fbtn.GestureRecognizers.Add(tapBtn);
                slMenu.Children.Add(fbtn);
            }
            slContent.Children.Add(slMenu);
        }

        /// <summary>
        /// Shows the loading dialog until the root page has been replaced. The cast gives access to
        /// SetRootPage on the concrete NavigationService.
        /// </summary>
        async void BotonAtras_Tapped(object sender, EventArgs e)
        {
            UserDialogs.Instance.ShowLoading("Actualizando...");
            // The stack is popped to root before MainPage is replaced with the page from
            // SetRootPage("MasterView").
            await Navigation.PopToRootAsync();
            Application.Current.MainPage = ((NavigationService)_navigationService).SetRootPage("MasterView");
            UserDialogs.Instance.HideLoading();
        }
    }
}
