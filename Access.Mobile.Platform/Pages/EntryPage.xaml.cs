/*
 * Shows a loading screen with a status message and draws the full product logo on a SkiaSharp
 * canvas when the canvas is painted. On phones the page locks the device to portrait and skips
 * size tracking. On other idioms OnSizeAllocated records the page size, and the paint handler uses
 * it to tell landscape from portrait when it picks a tablet scale.
 */
using Access.Mobile.Platform.Abstractions.Enums;
using Access.Mobile.Platform.Abstractions.Interfaces;
using Access.Mobile.Platform.Helpers;
using Microsoft.Extensions.DependencyInjection;
using System;
using Xamarin.Forms;

namespace Access.Mobile.Platform.Pages
{
    [Xamarin.Forms.Xaml.XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class EntryPage : ContentPage
    {
        /// <summary>
        /// Last size stored by OnSizeAllocated. Both stay 0 on phones and until the first
        /// allocation, so a tablet painted before then takes the portrait branch because 0 &gt; 0
        /// is false.
        /// </summary>
        double width;
        double height;

        public EntryPage()
        {
            InitializeComponent();

            LoadingText.Text = "Getting things ready...";

            // lock the orientation if this is a phone
            if (Device.Idiom == TargetIdiom.Phone)
            {
                App.ServiceProvider.GetService<IDeviceService>().LockOrientation(DisplayOrientation.Portrait);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // lock the orientation if this is a phone
            if (Device.Idiom == TargetIdiom.Phone)
            {
                // The lock is applied again each time the page appears, not only when it is
                // constructed.
                App.ServiceProvider.GetService<IDeviceService>().LockOrientation(DisplayOrientation.Portrait);
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // phones keep a locked orientation, so no size tracking is needed
            if (Device.Idiom == TargetIdiom.Phone)
            {
                return;
            }

            // The canvas is not invalidated here, so a new size only takes effect on the next
            // paint.
            if (width != this.width || height != this.height)
            {
                this.width = width;
                this.height = height;
            }
        }

        #region Event Handlers

        void OnCanvasViewPaintSurface(object sender, SkiaSharp.Views.Forms.SKPaintSurfaceEventArgs args)
        {
            // Supplies the three fill colours below. The one shared paint gets each colour just
            // before its path is drawn, so each set-then-draw pair must stay in order.
            var uiService = App.ServiceProvider.GetService<IUiService>();

            SkiaSharp.SKImageInfo info = args.Info;
            SkiaSharp.SKSurface surface = args.Surface;
            SkiaSharp.SKCanvas canvas = surface.Canvas;

            canvas.Clear();

            SkiaSharp.SKRect accessLogoPathBounds;
            SkiaSharp.SKRect accessTextPathBounds;
            SkiaSharp.SKRect productTextPathBounds;

            AppConstants.AppFullProductLogoSettings.AccessLogoPath.GetTightBounds(out accessLogoPathBounds);
            AppConstants.AppFullProductLogoSettings.AccessTextPath.GetTightBounds(out accessTextPathBounds);
            AppConstants.AppFullProductLogoSettings.ProductTextPath.GetTightBounds(out productTextPathBounds);

            // Position the image's center at the bottom
            canvas.Translate(info.Width / 2, info.Height);

            // Every term but the last cancels, leaving productTextPathBounds.Right. With logo
            // width 40, text left 50 and width 100, and product left 160 and width 60, it gives 40
            // + 10 + 100 + 10 + 60 = 220 = 160 + 60.
            float scaleWidth = accessLogoPathBounds.Width +
                               (accessTextPathBounds.Left - accessLogoPathBounds.Width) +
                               accessTextPathBounds.Width +
                               (productTextPathBounds.Left - (accessLogoPathBounds.Width +
                                                              accessTextPathBounds.Width +
                                                              (accessTextPathBounds.Left - accessLogoPathBounds.Width))) +
                               productTextPathBounds.Width;

            // Fits that span to the full canvas width: a 1000-pixel canvas with scaleWidth 220
            // gives about 4.55.
            float scale = info.Width / scaleWidth;

            // Tablets draw smaller: landscape keeps 45% of the canvas width and portrait 55%, so a
            // 1000-pixel landscape canvas gives 450 / 220, about 2.05.
            if (Device.Idiom == TargetIdiom.Tablet)
            {
                if(width > height)
                {
                    scale = Convert.ToSingle(info.Width - (info.Width * 0.55)) / scaleWidth;
                }
                else
                {
                    scale = Convert.ToSingle(info.Width - (info.Width * 0.45)) / scaleWidth;
                }
            }

            // The next translate is in logo units. It centres the span from the logo's left edge
            // to scaleWidth. Because MidY * 2 equals Top + Bottom, its vertical offset is minus
            // the logo's Bottom, which puts the logo's bottom edge on the canvas bottom.
            canvas.Scale(scale);

            // Back to top
            canvas.Translate(-(accessLogoPathBounds.Left + scaleWidth) / 2,
                             -accessLogoPathBounds.MidY * 2 + accessLogoPathBounds.Top);

            // set the fill color for the Access logo
            AppConstants.AppFullProductLogoSettings.FullProductLogoPaint.Color = SkiaSharp.SKColor.Parse(uiService.GetResourceFromDictionary<Color>("AccessLogoColor").ToHex());

            // draw the Access logo
            canvas.DrawPath(AppConstants.AppFullProductLogoSettings.AccessLogoPath,
                            AppConstants.AppFullProductLogoSettings.FullProductLogoPaint);

            // set the fill color for the Access logo text
            AppConstants.AppFullProductLogoSettings.FullProductLogoPaint.Color = SkiaSharp.SKColor.Parse(uiService.GetResourceFromDictionary<Color>("AccessTextColor").ToHex());

            // draw the Access logo text
            canvas.DrawPath(AppConstants.AppFullProductLogoSettings.AccessTextPath,
                            AppConstants.AppFullProductLogoSettings.FullProductLogoPaint);

            // set the fill color for the Product logo text
            AppConstants.AppFullProductLogoSettings.FullProductLogoPaint.Color = SkiaSharp.SKColor.Parse(uiService.GetResourceFromDictionary<Color>("ProductTextColor").ToHex());

            // draw the Product logo text
            canvas.DrawPath(AppConstants.AppFullProductLogoSettings.ProductTextPath,
                            AppConstants.AppFullProductLogoSettings.FullProductLogoPaint);
        }

        #endregion
    }
}
