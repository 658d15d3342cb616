using System;

namespace SyreFen.Utils
{
    /// <summary>
    /// Slider arithmetic shared by ValueAsAngleConverter and EMApplication.Utils.CoerceValueConverter.
    /// </summary>
    public static class MathHelpers
    {
        /// <summary>
        /// The value's place in the range as an angle on a full turn: the minimum gives 0, the
        /// maximum 360 degrees. An empty range gives 0.
        /// </summary>
        public static double ValueAsAngle(double min, double max, double value)
        {
            if (max == min)
                return 0.0;
            return (value - min) / (max - min) * 360.0;
        }

        /// <summary>
        /// Snaps the value to the nearest step counted from the minimum, then keeps it within the
        /// range; a step of 0 or less only keeps it within the range.
        /// </summary>
        public static double ValueInTickFrequencyAndRange(double min, double max, double tickFrequency, double value)
        {
            if (tickFrequency > 0)
                value = min + Math.Round((value - min) / tickFrequency) * tickFrequency;
            return Math.Max(min, Math.Min(max, value));
        }
    }
}
