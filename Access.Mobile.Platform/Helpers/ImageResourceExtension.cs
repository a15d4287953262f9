/*
 * XAML markup extension that turns a resource name into an ImageSource loaded from the assembly
 * containing this class. A null Source yields null instead of a lookup.
 */
using System;
using System.Reflection;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Access.Mobile.Platform.Helpers
{
    /// <summary>
    /// Marking Source as the content property lets XAML give the name positionally, without writing
    /// Source=.
    /// </summary>
    [ContentProperty(nameof(Source))]
    public class ImageResourceExtension : IMarkupExtension
    {
        public string Source { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Source == null)
                return null;

            return ImageSource.FromResource(Source, typeof(ImageResourceExtension).GetTypeInfo().Assembly);
        }
    }
}
