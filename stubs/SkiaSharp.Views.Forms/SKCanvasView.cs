// Stand-in for the SkiaSharp.Views.Forms package: a canvas view painted by its owner on a real
// SkiaSharp raster surface the size of the view.
using System;
using SkiaSharp;
using Xamarin.Forms;

namespace SkiaSharp.Views.Forms
{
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

    public class SKCanvasView : View
    {
        bool _paintPending;

        public SKCanvasView()
        {
            SizeChanged += (sender, e) => InvalidateSurface();
        }

        public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;

        /// <summary>
        /// Asks for a repaint on the next turn of the main thread; asks made before it come to one.
        /// </summary>
        public void InvalidateSurface()
        {
            if (_paintPending)
                return;
            _paintPending = true;
            Device.BeginInvokeOnMainThread(Paint);
        }

        void Paint()
        {
            _paintPending = false;
            var density = Device.Info?.ScalingFactor ?? 1;
            var width = (int)(Width * density);
            var height = (int)(Height * density);
            if (width <= 0 || height <= 0)
                return;
            var info = new SKImageInfo(width, height);
            using (var surface = SKSurface.Create(info))
            {
                PaintSurface?.Invoke(this, new SKPaintSurfaceEventArgs(surface, info));
            }
        }
    }

    public static class Extensions
    {
        public static SKColor ToSKColor(this Color color) =>
            new SKColor((byte)(color.R * 255), (byte)(color.G * 255), (byte)(color.B * 255), (byte)(color.A * 255));
    }
}
