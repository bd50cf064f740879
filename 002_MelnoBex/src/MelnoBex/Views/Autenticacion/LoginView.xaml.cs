/*
 * Login page that hides its navigation bar, makes two labels tappable to push the registration and
 * password-recovery pages, and paints decorative circles onto a SkiaSharp surface in the page's
 * bottom-right corner.
 */
using MelnoBex.Views;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelnoBex.Views.Autenticacion
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginView : ContentPage
    {
        public LoginView()
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);

            // Must follow InitializeComponent, which sets the label fields these methods use.
            lblRegistrarse_click();
            lblRecuperarCuenta_click();
        }

        public void lblRegistrarse_click()
        {
            // Each call adds another recognizer, so calling it twice would push the page twice per
            // tap.
            this.lblRegistrarse.GestureRecognizers.Add(
                new TapGestureRecognizer
                {
                    Command = new Xamarin.Forms.Command(async () =>
                    {
                        await this.Navigation.PushAsync(new RegistrarseView());
                    })
                });
        }

        public void lblRecuperarCuenta_click()
        {
            this.lblRecuperarCuenta.GestureRecognizers.Add(
                new TapGestureRecognizer
                {
                    Command = new Xamarin.Forms.Command(async () =>
                    {
                        await this.Navigation.PushAsync(new RecuperarContrasenhaView());
                    })
                });
        }

        private void canvasView_PaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            SKImageInfo info = e.Info;
            SKSurface surface = e.Surface;
            SKCanvas canvas = surface.Canvas;

            using SKPaint paint = new SKPaint
            {
                IsAntialias = true,
                Style = SKPaintStyle.Fill,
                Color = Color.FromHex("#e80080").ToSKColor()
            };
            using SKPaint lineasPaint = new SKPaint
            {
                IsAntialias = true,
                Style = SKPaintStyle.Stroke,
                Color = Color.FromHex("#e80080").ToSKColor(),
                StrokeWidth = 2
            };

            // Centred exactly on the bottom-right corner, so only a quarter of the disc shows; on
            // a 400×800 surface the centre is (400, 800).
            canvas.DrawCircle(info.Width / 1, info.Height / 1, 100, paint);
            // Same 400×800 surface gives a centre of about (315, 748), a smaller disc up and left
            // of the corner one.
            canvas.DrawCircle(info.Width / 1.27f, info.Height / 1.07f, 35, paint);
            // Radius 112 draws a 2-pixel ring 12 pixels outside the filled 100-radius disc.
            canvas.DrawCircle(info.Width / 1, info.Height / 1, 112, lineasPaint);
        }
    }
}
