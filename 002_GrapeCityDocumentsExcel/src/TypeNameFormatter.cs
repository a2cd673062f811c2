/*
 * Produces readable type names for messages. Null gives "<Empty>". Primitives, string, object,
 * DateTime and their element types give the short name. Any other type gives the full name, with
 * generic arguments written in braces.
 */
using System;
using System.Linq;

namespace GrapeCity.Documents.Excel
{
	internal static class TypeNameFormatter
	{
		public static string GetDisplayName(object o)
		{
			return o == null ? "<Empty>" : GetTypeName(o.GetType());
		}

		private static string GetTypeName(Type t)
		{
			if (IsBuiltInType(t))
				return t.Name;
			if (t.IsConstructedGenericType)
			{
				// Each argument is formatted recursively, and the backtick arity suffix is cut
				// off, so List<int> becomes System.Collections.Generic.List{Int32}.
				string name = string.Join(", ",
					t.GetGenericArguments().Select(GetTypeName));
				return GetConstructedTypeName(t) + "{" + name + "}";
			}

			return t.FullName;
		}

		private static string GetConstructedTypeName(Type t)
		{
			string full = t.FullName;
			int index = full.LastIndexOf("`", StringComparison.Ordinal);
			return index < 0 ? full : full.Substring(0, index);
		}

		private static bool IsBuiltInType(Type t)
		{
			// Arrays are judged by their element type, so int[] keeps its short name, Int32[].
			Type element = t.HasElementType ? t.GetElementType() : t;

			return element.IsPrimitive
				|| element == typeof(string)
				|| element == typeof(object)
				|| element == typeof(DateTime);
		}
	}

}
