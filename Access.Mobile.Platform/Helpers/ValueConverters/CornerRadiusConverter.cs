/*
 * One-way binding converter that returns half of a bound double; half a size used as a corner
 * radius gives a fully rounded edge.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Access.Mobile.Platform.Helpers.ValueConverters
{
    public class CornerRadiusConverter : IValueConverter
    {
        public CornerRadiusConverter()
        {        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Non-double input, including null or a boxed int, returns the int 0 rather than 0.0.
            if (!(value is double))
                return 0;

            var boundValue = (double)value;
            // Same as testing for a negative value: -10 gives 0, while 40 gives 20. NaN fails the
            // test and passes through as NaN.
            if (boundValue / 2 < 0)
                return 0;

            return boundValue / 2;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only OneWay bindings can use this converter; a TwoWay binding would hit this
            // exception.
            throw new NotImplementedException();
        }
    }
}
