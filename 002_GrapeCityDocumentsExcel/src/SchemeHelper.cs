using System;

using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    
    internal class SchemeHelper
    {
		internal static readonly string SjsPrefix = "sjs://";

		private static readonly List<string> KnownSchemes = new List<string>
		{
			"https:",
			"afs:",
			"callto:",
			"cid:",
			"afs:",
			"callto:",
			"cid:",
			"feed:",
			"file:",
			"ftp:",
			"gopher:",
			"http:",
			"im:",
			"mailto:",
			"mms:",
			"news:",
			"nntp:",
			"notes:",
			"onenote:",
			"prospero:",
			"sip:",
			"sips:",
			"tel:",
			"telnet:",
			"tn3270:",
			"wais:",
			"webcal:"
		};

		internal static bool IsKnownScheme(string value)
		{
			bool result = false;
			if (string.IsNullOrEmpty(value))
			{
				return result;
			}
			foreach (string item in KnownSchemes)
			{
				// The loop stops at the first matching prefix, so the order of the list does not
				// change the result.
				if (value.StartsWith(item))
				{
					result = true;
					break;
				}
			}
			return result;
		}

		internal static bool IsSjsScheme(string value)
		{
			if (string.IsNullOrEmpty(value))
			{
				return false;
			}
			if (value.StartsWith(SjsPrefix))
			{
				return true;
			}
			return false;
		}
	}
}
