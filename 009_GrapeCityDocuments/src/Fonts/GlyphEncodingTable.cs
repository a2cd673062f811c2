/*
 * Holds static read-only state shared by every instance of this partial class: a
 * string-to-character lookup and six preset instances, each assignable only during type
 * initialization.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace GrapeCity.Documents.Fonts
{
	internal partial class GlyphEncodingTable
	{
		/// <summary>
		/// Maps each string key to one character; keys are unique, as in any dictionary.
		/// </summary>
		private static readonly Dictionary<string, char> GlyphCharMap;

		/// <summary>
		/// Readonly fixes only the field reference, not the referenced instance's contents.
		/// </summary>
		public static readonly GlyphEncodingTable Primary;

		public static readonly GlyphEncodingTable Secondary;

		public static readonly GlyphEncodingTable Tertiary;

		public static readonly GlyphEncodingTable Quaternary;

		public static readonly GlyphEncodingTable Quinary;

		public static readonly GlyphEncodingTable Senary;
	}
}
