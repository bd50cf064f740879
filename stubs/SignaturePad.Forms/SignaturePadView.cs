// Stand-in for SignaturePad.Forms: SignaturePadView keeps the strokes the user drew and renders them to an image with SkiaSharp.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SkiaSharp;
using Xamarin.Forms;

namespace SignaturePad.Forms
{
    public enum SignatureImageFormat
    {
        Png,
        Jpeg
    }

    public class SignaturePadView : View
    {
        public static readonly BindableProperty StrokeWidthProperty =
            BindableProperty.Create(nameof(StrokeWidth), typeof(float), typeof(SignaturePadView), 2f);

        public static readonly BindableProperty StrokeColorProperty =
            BindableProperty.Create(nameof(StrokeColor), typeof(Color), typeof(SignaturePadView), Color.Black);

        public static readonly BindableProperty CaptionTextProperty =
            BindableProperty.Create(nameof(CaptionText), typeof(string), typeof(SignaturePadView), null);

        readonly List<Point[]> trazos = new List<Point[]>();

        public float StrokeWidth
        {
            get => (float)GetValue(StrokeWidthProperty);
            set => SetValue(StrokeWidthProperty, value);
        }

        public Color StrokeColor
        {
            get => (Color)GetValue(StrokeColorProperty);
            set => SetValue(StrokeColorProperty, value);
        }

        public string CaptionText
        {
            get => (string)GetValue(CaptionTextProperty);
            set => SetValue(CaptionTextProperty, value);
        }

        public bool IsBlank => trazos.Count == 0;

        // Called by the screen's `draw`: one stroke through the given points (pad coordinates).
        public void Draw(IEnumerable<Point> points)
        {
            var trazo = points?.ToArray();
            if (trazo != null && trazo.Length > 0) trazos.Add(trazo);
        }

        public void Clear() => trazos.Clear();

        public Task<Stream> GetImageStreamAsync(SignatureImageFormat format, bool shouldCrop)
        {
            if (IsBlank) return Task.FromResult<Stream>(null);
            float grosor = StrokeWidth > 0 ? StrokeWidth : 1f;
            var todos = trazos.SelectMany(t => t).ToList();
            float x0 = 0, y0 = 0;
            // Without cropping, the image is WidthRequest by HeightRequest, or 300 where either is
            // unset, rather than the size the pad was laid out at as in SignaturePad.Forms.
            int ancho = WidthRequest > 0 ? (int)WidthRequest : 300, alto = HeightRequest > 0 ? (int)HeightRequest : 300;
            if (shouldCrop)
            {
                x0 = (float)todos.Min(p => p.X) - grosor;
                y0 = (float)todos.Min(p => p.Y) - grosor;
                ancho = (int)System.Math.Ceiling(todos.Max(p => p.X) + grosor - x0);
                alto = (int)System.Math.Ceiling(todos.Max(p => p.Y) + grosor - y0);
            }
            var fondo = BackgroundColor;
            using (var surface = SKSurface.Create(new SKImageInfo(System.Math.Max(ancho, 1), System.Math.Max(alto, 1))))
            using (var pintura = new SKPaint { IsAntialias = true, Style = SKPaintStyle.Stroke, StrokeWidth = grosor, StrokeCap = SKStrokeCap.Round, StrokeJoin = SKStrokeJoin.Round, Color = AColor(StrokeColor, SKColors.Black) })
            {
                var canvas = surface.Canvas;
                canvas.Clear(AColor(fondo, format == SignatureImageFormat.Jpeg ? SKColors.White : SKColors.Transparent));
                canvas.Translate(-x0, -y0);
                foreach (var trazo in trazos)
                {
                    if (trazo.Length == 1)
                    {
                        canvas.DrawPoint((float)trazo[0].X, (float)trazo[0].Y, pintura);
                        continue;
                    }
                    using (var camino = new SKPath())
                    {
                        camino.MoveTo((float)trazo[0].X, (float)trazo[0].Y);
                        for (int i = 1; i < trazo.Length; i++) camino.LineTo((float)trazo[i].X, (float)trazo[i].Y);
                        canvas.DrawPath(camino, pintura);
                    }
                }
                var ms = new MemoryStream();
                using (var imagen = surface.Snapshot())
                using (var datos = imagen.Encode(format == SignatureImageFormat.Jpeg ? SKEncodedImageFormat.Jpeg : SKEncodedImageFormat.Png, 100))
                    datos.SaveTo(ms);
                ms.Position = 0;
                return Task.FromResult<Stream>(ms);
            }
        }

        static SKColor AColor(Color c, SKColor siNoHay) =>
            c.IsDefault ? siNoHay : new SKColor((byte)(c.R * 255), (byte)(c.G * 255), (byte)(c.B * 255), (byte)(c.A * 255));
    }
}
