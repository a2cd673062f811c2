using System;

namespace GrapeCity.Documents.Excel
{
	/// <summary>
	/// Provides helpers for building names from guids.
	/// </summary>
	internal static class DefinedNameFormatter
	{
		/// <summary>
		/// Wraps a guid represented by a string in braces.
		/// </summary>
		/// <param name="guid"></param>
		/// <returns>the guid string wrapped in braces.</returns>
		public static string WrapInBraces(string guid)
		{
      // No check is made for braces already present, so a wrapped input ends up with doubled
      // braces.
      return "{" + guid + "}";
		}

		/// <summary>
		/// Generate the defined name for the specified guid and kind.
		/// </summary>
		public static string FormatDefinedName(string guid, BuiltInNameKind2 protectionType)
		{
			// Braces are removed only when both are present, so "{a-b}" and "a-b" give the same
			// name.
			if (guid.StartsWith("{") && guid.EndsWith("}"))
			{
				guid = guid.Substring(1, guid.Length - 2);
			}
			// Example: "{1-2}" with a kind named Foo gives "Z_1_2_.wvu.Foo"; hyphens become
			// underscores.
			return "Z_" + guid.Replace("-", "_") + "_.wvu." + Enum.GetName(typeof(BuiltInNameKind2), protectionType);
		}
  }
}
