/*
 * Tells whether a double lies strictly between -0.05 and 0.05.
 */
using System;

namespace GrapeCity.Documents.Excel
{
    internal static class DoubleExtensions
    {
        public static bool IsNearZero(this double value, RenderTarget axis)
        {
            return Math.Abs(value) < 0.05;
        }
    }
}
