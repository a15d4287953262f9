/*
 * Builds an error overlay in code. The constructor lays a full-size background image under a
 * padded stack of detail image, title, message and button, and binds each child to the overlay's
 * own bindable properties with source: this, so values set on the control or bound from a page
 * flow straight to the children. DetailImage is the one property not bound: its change callback
 * loads the named embedded resource into the detail image, or clears it on null.
 * SetButtonBottomMargin adjusts the button after construction.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace Access.Mobile.Platform.Controls
{
    /// <summary>
    /// Covers the page with a background image, a picture of the problem, a title, a message and
    /// one button. DetailImage is the name of an image embedded in the app.
    /// </summary>
    public class ErrorOverlay : ContentView
    {
        /// <summary>
        /// None of these properties has a default value, so each reference-typed one is null until
        /// it is set.
        /// </summary>
        public static readonly BindableProperty ErrorTitleProperty = BindableProperty.Create(nameof(ErrorTitle), typeof(string), typeof(ErrorOverlay));
        public static readonly BindableProperty ErrorMessageProperty = BindableProperty.Create(nameof(ErrorMessage), typeof(string), typeof(ErrorOverlay));
        public static readonly BindableProperty ButtonTextProperty = BindableProperty.Create(nameof(ButtonText), typeof(string), typeof(ErrorOverlay));
        public static readonly BindableProperty ButtonCommandProperty = BindableProperty.Create(nameof(ButtonCommand), typeof(ICommand), typeof(ErrorOverlay));
        public static readonly BindableProperty BackgroundImageProperty = BindableProperty.Create(nameof(BackgroundImage), typeof(ImageSource), typeof(ErrorOverlay));
        /// <summary>
        /// The image is resolved from this control's assembly, so the name must be the resource
        /// name of an image embedded there; null clears the picture.
        /// </summary>
        public static readonly BindableProperty DetailImageProperty = BindableProperty.Create(nameof(DetailImage), typeof(string), typeof(ErrorOverlay),
            propertyChanged: (bindable, oldValue, newValue) => ((ErrorOverlay)bindable)._detailImage.Source = newValue == null
                ? null
                : ImageSource.FromResource((string)newValue, typeof(ErrorOverlay).Assembly));

        /// <summary>
        /// Kept as a field because the DetailImage change callback sets its Source directly rather
        /// than through a binding.
        /// </summary>
        private readonly Image _detailImage;
        /// <summary>
        /// Kept so SetButtonBottomMargin can reach the button after the layout is built.
        /// </summary>
        private readonly Button _button;

        public ErrorOverlay()
        {
            // AspectFill covers the whole overlay, cropping the image when its shape differs.
            var background = new Image { Aspect = Aspect.AspectFill };
            background.SetBinding(Image.SourceProperty, new Binding(nameof(BackgroundImage), source: this));

            // The fixed height of 120 keeps the picture's slot steady whatever the source size.
            _detailImage = new Image { HeightRequest = 120 };

            var title = new Label { FontSize = 24, HorizontalTextAlignment = TextAlignment.Center };
            title.SetBinding(Label.TextProperty, new Binding(nameof(ErrorTitle), source: this));

            var message = new Label { HorizontalTextAlignment = TextAlignment.Center };
            message.SetBinding(Label.TextProperty, new Binding(nameof(ErrorMessage), source: this));

            // EndAndExpand pushes the button to the bottom of the stack, below the free space.
            _button = new Button { VerticalOptions = LayoutOptions.EndAndExpand };
            _button.SetBinding(Button.TextProperty, new Binding(nameof(ButtonText), source: this));
            _button.SetBinding(Button.CommandProperty, new Binding(nameof(ButtonCommand), source: this));

            // A Grid with no row or column definitions puts both children in one cell, so the
            // stack lies over the background.
            Content = new Grid
            {
                Children =
                {
                    background,
                    new StackLayout
                    {
                        Padding = new Thickness(30),
                        Spacing = 20,
                        Children = { _detailImage, title, message, _button }
                    }
                }
            };
        }

        public string ErrorTitle
        {
            get => (string)GetValue(ErrorTitleProperty);
            set => SetValue(ErrorTitleProperty, value);
        }

        public string ErrorMessage
        {
            get => (string)GetValue(ErrorMessageProperty);
            set => SetValue(ErrorMessageProperty, value);
        }

        public string ButtonText
        {
            get => (string)GetValue(ButtonTextProperty);
            set => SetValue(ButtonTextProperty, value);
        }

        public ICommand ButtonCommand
        {
            get => (ICommand)GetValue(ButtonCommandProperty);
            set => SetValue(ButtonCommandProperty, value);
        }

        public ImageSource BackgroundImage
        {
            get => (ImageSource)GetValue(BackgroundImageProperty);
            set => SetValue(BackgroundImageProperty, value);
        }

        /// <summary>
        /// Holds a resource name, not an ImageSource; the change callback above turns it into the
        /// picture.
        /// </summary>
        public string DetailImage
        {
            get => (string)GetValue(DetailImageProperty);
            set => SetValue(DetailImageProperty, value);
        }

        /// <summary>
        /// Lifts the button by the given amount, e.g. above a home indicator.
        /// </summary>
        public void SetButtonBottomMargin(double bottom)
        {
            // Only the bottom is set; any other margin the button had becomes zero.
            _button.Margin = new Thickness(0, 0, 0, bottom);
        }
    }
}
