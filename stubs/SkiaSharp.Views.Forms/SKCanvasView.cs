// Stand-in for SkiaSharp.Views.Forms (no registry here serves it): the platform paints it into a real SKSurface.
using System;
using Xamarin.Forms;

namespace SkiaSharp.Views.Forms
{
    public class SKCanvasView : View
    {
        SKImageInfo info;

        public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;

        public SKImage Paint(int width, int height)
        {
            info = new SKImageInfo(width, height);
            using (var surface = SKSurface.Create(info))
            {
                PaintSurface?.Invoke(this, new SKPaintSurfaceEventArgs { Surface = surface });
                return surface.Snapshot();
            }
        }

        /// <summary>
        /// Repaints at once, and only after a first Paint; SkiaSharp's view just schedules a
        /// redraw.
        /// </summary>
        public void InvalidateSurface()
        {
            if (info.Width > 0) Paint(info.Width, info.Height);
        }
    }

    public class SKPaintSurfaceEventArgs : EventArgs
    {
        public SKSurface Surface { get; set; }
    }
}
