// Stand-in for SkiaSharp.Views.Forms: SKCanvasView paints on a real raster SKSurface when it is shown.
using System;
using SkiaSharp;
using Xamarin.Forms;

namespace SkiaSharp.Views.Forms
{
    public class SKCanvasView : View
    {
        public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;

        // Called by the screen when it shows the view: the size is the requested one, 300x300 when unset.
        public void InvalidateSurface()
        {
            int ancho = WidthRequest > 0 ? (int)WidthRequest : 300;
            int alto = HeightRequest > 0 ? (int)HeightRequest : 300;
            var info = new SKImageInfo(ancho, alto);
            using (var surface = SKSurface.Create(info))
                PaintSurface?.Invoke(this, new SKPaintSurfaceEventArgs(surface, info));
        }
    }

    public class SKPaintSurfaceEventArgs : EventArgs
    {
        public SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info)
        {
            Surface = surface;
            Info = info;
        }

        public SKSurface Surface { get; }
        public SKImageInfo Info { get; }
    }

    public static class Extensions
    {
        public static SKColor ToSKColor(this Color color) =>
            new SKColor((byte)(color.R * 255), (byte)(color.G * 255), (byte)(color.B * 255), (byte)(color.A * 255));
    }
}
