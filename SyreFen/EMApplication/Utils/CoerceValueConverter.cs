/*
 * Keeps a slider's value within its minimum, maximum and tick steps when it is bound through a
 * multi-binding, and shows that value as text. Convert reads the bound minimum, maximum, tick
 * frequency and value, along with the slider itself. It snaps the value with
 * MathHelpers.ValueInTickFrequencyAndRange, writes the result to the slider and returns the
 * slider's value as a string. ConvertBack reads the slider stored by Convert, so Convert must
 * first run with a Slider at index 4.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Ralbevel.ApplicationUtils;
using EMApplication.ViewModels;
using SyreFen.Utils;

namespace EMApplication.Utils
{
    public class CoerceValueConverter : IMultiValueConverter
    {
        private Slider myslider;
        /// <summary>
        /// While this is true, a nested Convert call, such as one caused by assigning
        /// myslider.Value, returns the slider's current value as text and does not compute it
        /// again.
        /// </summary>
        private bool slidermoved = false;
        private TextBox mytextBox;

        /// <summary>
        ///     Multi Value Converter. Converts Slider value when changed.
        ///     0: = Minimum
        ///     1: = Maximum
        ///     2: = Tickfrequency
        ///     3: = Value
        ///     4: = Slider
        ///     5: = TextBox
        /// </summary>
        /// <param name="values"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            double min;
            double max;
            double tickFrequency;
            double value = 0;

            if (slidermoved)
                return myslider.Value.ToString();

            // Null inputs, a missing Slider or any text that does not parse as a double make
            // Convert return 0 rather than a string.
            if ((values[0] == null) || (values[1] == null) || (values[2] == null) || (values[3] == null))
                return 0;

            if (!(values[4] is Slider))
                return 0;
            myslider = values[4] as Slider;

            mytextBox = values[5] as TextBox;

            if (!double.TryParse(values[0].ToString(), out min)) return 0;
            if (!double.TryParse(values[1].ToString(), out max)) return 0;
            if (!double.TryParse(values[2].ToString(), out tickFrequency)) return 0;
            if (!double.TryParse(values[3].ToString(), out value)) return 0;

            slidermoved = true;
            myslider.Value = MathHelpers.ValueInTickFrequencyAndRange(min, max, tickFrequency, value);
            slidermoved = false;

            return myslider.Value.ToString();
        }

        /// <summary>
        ///     Multi value converter convertback.
        ///     0: = Minimum
        ///     1: = Maximum
        ///     2: = Tickfrequency
        ///     3: = Value
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetTypes"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter,
            CultureInfo culture)
        {
            // The array is sized by targetTypes, and indices 0 to 3 are filled, so the binding
            // needs at least four targets.
            object[] objects = new object[targetTypes.Count()];
            double temp;

            objects[1] = myslider.Maximum;
            objects[2] = myslider.TickFrequency;
            objects[0] = myslider.Minimum;

            // When the edited text is null or not a number, the slider's current value is snapped
            // and sent back instead.
            if ((value == null) || !double.TryParse(value.ToString(), out temp))
                temp = myslider.Value;

            objects[3] = MathHelpers.ValueInTickFrequencyAndRange(myslider.Minimum, myslider.Maximum, myslider.TickFrequency, temp);

            return objects;
        }
    }
}
