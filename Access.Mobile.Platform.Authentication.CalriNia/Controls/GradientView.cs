/*
 * Draws a two-color linear gradient behind a Xamarin.Forms view, using a SkiaSharp canvas that
 * fills the control. Each of the three bindable properties redraws the canvas when it is set,
 * either through its CLR setter or, for bindings and styles, through its change callback, which
 * routes back into that setter. The paint handler reads the current colors, direction and corner
 * radius at draw time, so a property change only needs an invalidation. CornerRadius is a plain
 * property: changing it does not invalidate the canvas, and it takes effect on the next paint.
 */
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;

namespace Access.Mobile.Platform.Authentication.CalriNia.Controls
{
    public class GradientView : ContentView
    {
        public static readonly BindableProperty StartColorProperty = BindableProperty.Create("StartColor",
            typeof(Color), typeof(GradientView), default(Color), BindingMode.TwoWay, propertyChanged: StartColorPropertyChanged);

        public static readonly BindableProperty EndColorProperty = BindableProperty.Create("EndColor",
            typeof(Color), typeof(GradientView), default(Color), BindingMode.TwoWay, propertyChanged: EndColorPropertyChanged);

        public static readonly BindableProperty HorizontalProperty = BindableProperty.Create("Horizontal",
            typeof(bool), typeof(GradientView), false, BindingMode.TwoWay, propertyChanged: HorizontalPropertyChanged);

        private readonly SKCanvasView _canvasView;

        public GradientView()
        {
            _canvasView = new SKCanvasView();
            _canvasView.PaintSurface += OnCanvasViewPaintSurface;
            AbsoluteLayout.SetLayoutFlags(_canvasView, AbsoluteLayoutFlags.All);
            // With AbsoluteLayoutFlags.All every value is proportional, and a proportional X or Y
            // of 1 places the child at (parentSize - childSize) * 1. That is 0 when width and
            // height are also 1, so the canvas covers the whole layout.
            AbsoluteLayout.SetLayoutBounds(_canvasView, new Rectangle(1, 1, 1, 1));

            var layout = new AbsoluteLayout();
            layout.Children.Add(_canvasView);
            Content = layout;
        }

        public bool HasShadow { get; set; }

        public double CornerRadius { get; set; }

        public Color StartColor
        {
            get => (Color)GetValue(StartColorProperty);
            set
            {
                SetValue(StartColorProperty, value);
                _canvasView.InvalidateSurface();
            }
        }

        /// <summary>
        /// This runs after SetValue has stored the new value. Calling the setter again stores an
        /// equal value, so the callback is not raised a second time, and the setter then
        /// invalidates the surface.
        /// </summary>
        private static void StartColorPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((GradientView)bindable).StartColor = (Color)newValue;
        }

        public Color EndColor
        {
            get => (Color)GetValue(EndColorProperty);
            set
            {
                SetValue(EndColorProperty, value);
                _canvasView.InvalidateSurface();
            }
        }

        private static void EndColorPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((GradientView)bindable).EndColor = (Color)newValue;
        }

        public bool Horizontal
        {
            get => (bool)GetValue(HorizontalProperty);
            set
            {
                SetValue(HorizontalProperty, value);
                _canvasView.InvalidateSurface();
            }
        }

        private static void HorizontalPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((GradientView)bindable).Horizontal = (bool)newValue;
        }

        private void OnCanvasViewPaintSurface(object sender, SKPaintSurfaceEventArgs args)
        {
            var info = args.Info;
            var canvas = args.Surface.Canvas;
            // Clearing wipes the previous frame, so the area outside a rounded rectangle does not
            // keep old pixels.
            canvas.Clear();
            SKColor[] colors =
            {
                StartColor.ToSKColor(),
                EndColor.ToSKColor()
            };

            var start = new SKPoint(0, 0);
            // Coordinates are surface pixels from args.Info. Horizontal runs the gradient left to
            // right along the top edge; otherwise it runs top to bottom along the left edge.
            var end = Horizontal ? new SKPoint(info.Width, 0) : new SKPoint(0, info.Height);
            var box = new SKRect(0, 0, info.Width, info.Height);
            // Null positions spread the two colors evenly, with StartColor at the start point and
            // EndColor at the end point. Clamp would extend the end colors past the segment, but
            // the box here matches it exactly.
            using (var shader = SKShader.CreateLinearGradient(start, end, colors, null, SKShaderTileMode.Clamp))
            {
                using (var paint = new SKPaint
                {
                    Style = SKPaintStyle.Fill,
                    Shader = shader
                })
                {
                    // A radius of zero or less draws a plain rectangle.
                    if (CornerRadius > 0)
                    {
                        var cornerRadius = CornerRadius;
                        if (Device.RuntimePlatform == Device.Android)
                        {
                            // On Android the radius is multiplied by four: CornerRadius 10 draws a
                            // 40-pixel radius there and a 10-pixel radius elsewhere.
                            cornerRadius = CornerRadius * 4;
                        }

                        canvas.DrawRoundRect(box, (float)cornerRadius, (float)cornerRadius, paint);
                    }
                    else
                    {
                        canvas.DrawRect(box, paint);
                    }
                }
            }
        }
    }
}
