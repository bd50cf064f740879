namespace MelnoBex.Views.Popups
{
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using Rg.Plugins.Popup.Pages;

    public partial class DetalleGastosViajeGDPopup : PopupPage
    {
        static DataTemplate LoadDataTemplate()
        {
            return new DataTemplate(() =>
            {
                var frame = new Frame
                {
                    Padding = new Thickness(16.0),
                    Margin = new Thickness(10.0)
                };
                frame.SetAppThemeColor(Frame.BorderColorProperty, ColorDeRecurso("LightPrimaryColor"), ColorDeRecurso("DarkPrimaryColor"));

                var stackLayout4 = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };

                var stackLayout1 = new StackLayout { Orientation = StackOrientation.Horizontal };

                var label1 = new Label
                {
                    FontSize = 20,
                    TextColor = ColorDeRecurso("FontColorSecondary"),
                    FontFamily = "ProximaNova_Bold"
                };
                label1.SetBinding(Label.TextProperty, "TipoGasto");
                stackLayout1.Children.Add(label1);

                var label2 = new Label
                {
                    FontSize = 20,
                    FontFamily = "ProximaNova_Regular"
                };
                label2.SetBinding(Label.TextProperty, "Campo1");
                stackLayout1.Children.Add(label2);

                var label3 = new Label
                {
                    FontSize = 20,
                    FontFamily = "ProximaNova_Regular"
                };
                label3.SetBinding(Label.TextProperty, "Campo2");
                stackLayout1.Children.Add(label3);

                var label4 = new Label
                {
                    Text = "\uDB80\uDD33",
                    FontFamily = "MaterialDesignIcons",
                    TextColor = Color.Green,
                    FontSize = 22,
                    Margin = new Thickness(-5.0, 0.0, 0.0, 0.0)
                };
                stackLayout1.Children.Add(label4);
                stackLayout4.Children.Add(stackLayout1);

                var stackLayout3 = new StackLayout { Orientation = StackOrientation.Horizontal };

                var label5 = new Label
                {
                    Text = "$",
                    FontFamily = "ProximaNova_Bold",
                    FontSize = 20,
                    TextColor = ColorDeRecurso("FontColorSecondary")
                };
                stackLayout3.Children.Add(label5);

                var label6 = new Label
                {
                    FontSize = 20,
                    FontFamily = "ProximaNova_Regular"
                };
                label6.SetBinding(Label.TextProperty, "ValorTipoGasto");
                stackLayout3.Children.Add(label6);
                stackLayout4.Children.Add(stackLayout3);

                var stackLayout2 = new StackLayout { Orientation = StackOrientation.Horizontal };

                var label7 = new Label
                {
                    FontSize = 20,
                    FontFamily = "ProximaNova_Regular"
                };
                label7.SetBinding(Label.TextProperty, "FechaCreacionRegistro", stringFormat: "{0:dd/MM/yyyy hh:mm:ss tt}");
                stackLayout2.Children.Add(label7);
                stackLayout4.Children.Add(stackLayout2);

                frame.Content = stackLayout4;

                var viewCell = new ViewCell();
                viewCell.View = frame;
                return viewCell;
            });
        }

        static Color ColorDeRecurso(string clave)
        {
            return (Color)Application.Current.Resources[clave];
        }
    }
}
