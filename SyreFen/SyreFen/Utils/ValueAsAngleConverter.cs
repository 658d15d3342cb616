/*
 * Turns three bound values, in order minimum, maximum and value, into the result of
 * MathHelpers.ValueAsAngle for a one-way WPF multi-binding; ConvertBack throws.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace SyreFen.Utils
{
    public class ValueAsAngleConverter : IMultiValueConverter 
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values.Count() != 3)
                return 0.0;

            if (values[0] == null) return 0.0;
            if (values[1] == null) return 0.0;
            if (values[2] == null) return 0.0;

            // Each value is parsed from its ToString text with the thread's current culture, not
            // the culture argument; a wrong count or a null or unparseable value gives 0.0, while
            // {0, "100", 50} gives ValueAsAngle(0, 100, 50).
            double minimum;
            if (!Double.TryParse(values[0].ToString(), out minimum)) 
                return 0.0;
            double maximum;
            if (!Double.TryParse(values[1].ToString(), out maximum)) 
                return 0.0;

            double value = 0.0;
            if (!Double.TryParse(values[2].ToString(), out value)) 
                return 0.0;
            return MathHelpers.ValueAsAngle(minimum, maximum, value);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
