/*
 * Extension test for whether a double lies strictly within 0.05 of zero.
 */
using System;

namespace GrapeCity.Documents.Excel
{
	internal static class NumericExtensions
	{
		public static bool IsNearZero(this double value, RenderTarget target)
		{
			return Math.Abs(value - 0.0) < 0.05;
		}
	}
}
