/*
 * Draws a two-colour linear gradient that fills the whole view, using a SkiaSharp canvas placed
 * inside an AbsoluteLayout. StartColor, EndColor and Horizontal are bindable properties, and each
 * change asks the canvas to repaint. The paint handler reads the current colours, direction and
 * CornerRadius on every paint and fills either a plain or a rounded rectangle.
 */
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;

namespace Access.Mobile.Platform.Controls
{
    public class GradientView : ContentView
    {
        #region Fields

        /// <summary>
        /// The only child of the layout; all drawing happens in its PaintSurface handler.
        /// </summary>
        private readonly SKCanvasView _canvasView;

        #endregion

        #region Properties

        public bool HasShadow { get; set; }
        /// <summary>
        /// A plain property, so setting it does not trigger a repaint; a new value shows only on
        /// the next paint.
        /// </summary>
        public double CornerRadius { get; set; }

        #endregion

        public GradientView()
        {
            _canvasView = new SKCanvasView();

            _canvasView.PaintSurface += OnCanvasViewPaintSurface;
            // With the All flag, bounds are proportional. Width and height of 1 mean full size,
            // and an x and y of 1 combined with full size still places the canvas at the origin,
            // so it fills the layout.
            AbsoluteLayout.SetLayoutFlags(_canvasView, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(_canvasView, new Rectangle(1, 1, 1, 1));

            var layout = new AbsoluteLayout();
            layout.Children.Add(_canvasView);

            Content = layout;
        }

        #region StartColor

        public static readonly BindableProperty StartColorProperty =
                    BindableProperty.Create("StartColor", typeof(Color), typeof(GradientView), default(Color),
                                             propertyChanged: StartColorPropertyChanged);

        public Color StartColor
        {
            set
            {
                SetValue(StartColorProperty, value);
                _canvasView.InvalidateSurface();
            }

            get => (Color)GetValue(StartColorProperty);
        }

        static void StartColorPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var gradientView = (GradientView)bindable;
            // Bindings and styles call SetValue directly and bypass the CLR setter. Routing the
            // new value back through the setter makes sure the surface is invalidated; setting an
            // equal value again does not raise this callback, so there is no loop.
            gradientView.StartColor = (Color)newValue;
        }
        #endregion

        #region EndColor

        public static readonly BindableProperty EndColorProperty =
            BindableProperty.Create("EndColor", typeof(Color), typeof(GradientView), default(Color),
                                     propertyChanged: EndColorPropertyChanged);

        public Color EndColor
        {
            set
            {
                SetValue(EndColorProperty, value);
                _canvasView.InvalidateSurface();
            }

            get => (Color)GetValue(EndColorProperty);
        }

        static void EndColorPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var gradientView = (GradientView)bindable;
            gradientView.EndColor = (Color)newValue;
        }
        #endregion

        #region Horizontal

        public static readonly BindableProperty HorizontalProperty =
            BindableProperty.Create("Horizontal", typeof(bool), typeof(GradientView), default(bool),
                                     propertyChanged: HorizontalPropertyChanged);

        public bool Horizontal
        {
            set
            {
                SetValue(HorizontalProperty, value);
                _canvasView.InvalidateSurface();
            }

            get => (bool)GetValue(HorizontalProperty);
        }

        static void HorizontalPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var gradientView = (GradientView)bindable;
            gradientView.Horizontal = (bool)newValue;
        }
        #endregion

        private void OnCanvasViewPaintSurface(object sender, SKPaintSurfaceEventArgs args)
        {
            SKImageInfo info = args.Info;
            SKCanvas canvas = args.Surface.Canvas;

            // Clears to transparent so earlier frames do not show, for example in the corners
            // outside a rounded rectangle.
            canvas.Clear();

            var gradientColors = new[] { StartColor.ToSKColor(), EndColor.ToSKColor() };

            var gradientStartPoint = new SKPoint(0, 0);
            // Coordinates are surface pixels. A horizontal gradient runs left to right to (Width,
            // 0); otherwise it runs top to bottom to (0, Height).
            var gradientEndPoint = Horizontal
                ? new SKPoint(info.Width, 0)
                : new SKPoint(0, info.Height);

            using SKShader shader = SKShader.CreateLinearGradient(gradientStartPoint,
                gradientEndPoint, gradientColors, null, SKShaderTileMode.Clamp);
            // The shader gets null positions, so the two colours are spaced evenly between the
            // points, and Clamp extends the end colours past them. The shader and paint are
            // disposed when the method returns.
            using var paint = new SKPaint
            {
                Style = SKPaintStyle.Fill,
                Shader = shader
            };

            SKRect rect = new SKRect(0, 0, info.Width, info.Height);

            if (CornerRadius > 0)
            {
                var radius = CornerRadius;
                if (Device.RuntimePlatform == Device.Android)
                {
                    // On Android the radius is scaled by four, so a CornerRadius of 5 draws with
                    // 20 pixels; other platforms pass the value through unchanged.
                    radius = CornerRadius * 4;
                }

                canvas.DrawRoundRect(rect, (float)radius, (float)radius, paint);
            }
            else
            {
                canvas.DrawRect(rect, paint);
            }
        }
    }
}
