/*
 * WPF binding converters: one maps bool to Visibility, one maps it inverted, and one shows numeric
 * text as a whole number. None holds state, so one instance can serve many bindings.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using System.Windows;

namespace EMApplication.Utils {
    public class BoolToVisibilityConverter : IValueConverter {
        private const string FalseText = "";
        private const string TrueText = "<true>";

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            // A value whose text is empty returns false and "<true>" returns true, both as bool
            // rather than Visibility; a null value throws on ToString.
            if (value.ToString() == FalseText)
                return false;
            if (value.ToString() == TrueText)
                return true;

            // Any other value must be a boxed bool, or this cast throws.
            return (bool)value ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            var visibility = (Visibility)value;
            // Only Visible maps back to true; Hidden and Collapsed give false.
            return visibility == Visibility.Visible ? true : false;
        }
    }

    class BoolToVisibilityInverseConverter : IValueConverter {
        private const string FalseText = "";
        private const string TrueText = "<true>";

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            if (value.ToString() == FalseText)
                return false;
            if (value.ToString() == TrueText)
                return true;

            return !(bool)value ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            Visibility visibility = (Visibility)value;
            return visibility == Visibility.Collapsed ? true : false;
        }
    }

    class CurrencyConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            double doubleVal = 0;
            if (value != null && value.ToString().Length > 0) {
                try {
                    // Text that fails to parse leaves 0, shown as "0".
                    doubleVal = Double.Parse(value.ToString());
                }
                catch {

                }

            }

            // N0 rounds to no decimals and groups digits by the current culture, e.g. 1234.6
            // becomes "1,235" under en-US.
            return string.Format("{0:N0}", doubleVal);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotSupportedException();
        }
    }
}
