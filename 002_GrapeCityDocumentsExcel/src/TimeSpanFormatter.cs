/*
 * Formats a TimeSpan in its constant form, except that "g" drops one leading '0': 01:30:00 becomes
 * 1:30:00. Other format strings are ignored.
 */
using System;

namespace GrapeCity.Documents.Excel
{
	internal static class TimeSpanFormatter
	{
		public static string FormatTimeSpan(TimeSpan value, string format)
		{
			string text = value.ToString();
			if (format == "g" && text.StartsWith("0", StringComparison.Ordinal))
			{
				text = text.Substring(1);
			}
			return text;
		}
	}
}
