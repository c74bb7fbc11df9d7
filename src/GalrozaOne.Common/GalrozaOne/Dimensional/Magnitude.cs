/*
 * Snaps a value to the nearest of a set of reference values, measuring distance on a logarithmic
 * scale. Between sorts the candidates and finds the bounds around the value, and GetMagnitude
 * picks the closer bound.
 */
using GalrozaOne.Log;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GalrozaOne.Dimensional
{
    /// <summary>
    /// Magnitude operations
    /// </summary>
    public static class Magnitude
    {
        /// <summary>
        /// Gets the magnitude from ordered values.
        /// </summary>
        /// <param name="decimalValue">The decimal value.</param>
        /// <param name="values">The values.</param>
        public static double GetMagnitude(this double decimalValue, IEnumerable<double> values)
        {
            (double? minValue, double? maxValue) = Between(decimalValue, values);

            // With an empty set both bounds are null, so reading maxValue.Value throws.
            if (!minValue.HasValue)
                return maxValue.Value;

            if (!maxValue.HasValue)
                return minValue.Value;

            var logMin = Math.Log(minValue.Value);
            var logMax = Math.Log(maxValue.Value);
            var logValue = Math.Log(decimalValue);

            // For bounds 10 and 100 and a value of 30, ln(100/30)≈1.20 exceeds ln(30/10)≈1.10, so
            // 10 wins; ties go to the lower bound.
            return logMax - logValue < logValue - logMin ? maxValue.Value : minValue.Value;
        }

        private static (double? minValue, double? maxValue) Between(double a, IEnumerable<double> b)
        {
            double v = default;
            double? minValue = default;
            foreach (var c in b.OrderBy(v => v))
            {
                v = c;
                // A candidate equal to the value becomes the lower bound rather than the upper.
                if (v > a)
                    return (minValue, v);
                minValue = v;
            }
            return (minValue, default);
        }
    }
}
