namespace GrapeCity.Documents.Text
{
	/// <summary>
	/// Specifies the alignment of paragraph text in a layout box along the reading direction.
	/// </summary>
	public enum TextAlignment
	{
		/// <summary>
		/// Text is aligned to the leading edge of the layout box.
		/// </summary>
		Leading = 0,
		/// <summary>
		/// Text is aligned to the trailing edge of the layout box.
		/// </summary>
		Trailing = 1,
		/// <summary>
		/// Text is centered between the leading and trailing edge of the layout box.
		/// </summary>
		Center = 2,
		/// <summary>
		/// Text is aligned to the leading and trailing edge of the layout box,
		/// except for the last line and the line after an explicit line break
		/// (which are left-aligned).
		/// </summary>
		Justified = 3,
		/// <summary>
		/// Text is distributed evenly between leading and trailing edge of
		/// the layout box. An average inter-character spacing is adjusted for each
		/// line (including the last line, but not the lines after an explicit line break).
		/// </summary>
		Distributed = 4,
	}

	/// <summary>
	/// Specifies the alignment of paragraph text in a layout box along the line progression axis.
	/// </summary>
	public enum ParagraphAlignment
	{
		/// <summary>
		/// Text lines are aligned near to the beginning of the layout box.
		/// </summary>
		Near = 0,
		/// <summary>
		/// Text lines are aligned near to the end of the layout box.
		/// </summary>
		Far = 1,
		/// <summary>
		/// Text lines are centered between the head and tail of the layout box.
		/// </summary>
		Center = 2,
		/// <summary>
		/// Text lines are justified - distributed evenly between beginning and
		/// end of the layout box.
		/// </summary>
		Justified = 3,
		/// <summary>
		/// Text lines are distributed evenly from the beginning (top) of
		/// the box to the end (bottom) - an average space between lines is adjusted
		/// to cover the whole height of the layout box, unless the content height
		/// is greater than the
		/// layout height. The adjustment is not applied to the last line.
		/// </summary>
		Distributed = 4,
	}

	/// <summary>
	/// Specifies the strategy used by the text layout algorithm for calculations of line widths and offsets.
	/// </summary>
	public enum TextExtensionStrategy
	{
		/// <summary>
		/// <see cref="Normal"/> for Windows platform; <see cref="EastAsianExcel"/> for Mac and Linux.
		/// </summary>
		Default,
		/// <summary>
		/// Line extent and offsets are calculated using actual ascent, descent and line gap values
		/// from a font.
		/// </summary>
		Normal,
		/// <summary>
		/// Line extent is calculated using ascent and descent values defined at specific fallbacks:
		/// <list type="bullet">
		/// <item>
		/// <description>Windows: Win ascent/descent metrics.</description>
		/// </item>
		/// <item>
		/// <description>macOS: hhea ascent/descent metrics, unless the 'OS/2' table exists
		/// and has a non-zero sTypoAscender/sTypoDescender metrics, in which case they are used.</description>
		/// </item>
		/// </list>
		/// </summary>
		EastAsianExcel,
		/// <summary>
		/// Line extent is calculated using ascent and descent values defined at specific fallbacks:
		/// <list type="bullet">
		/// <item>
		/// <description>Windows: Win ascent/descent metrics.</description>
		/// </item>
		/// <item>
		/// <description>macOS: hhea ascent/descent metrics. Typographic ascent/descent metrics (from the OS/2 table) are not used.</description>
		/// </item>
		/// </list>
		/// </summary>
		Excel
	}
}
