/*
 * Lists glyph width variants; Default is zero, the others follow consecutively.
 */
namespace GrapeCity.Documents.Text
{
	public enum GlyphWidths
	{
		Default = 0,
		ProportionalWidths,
		ProportionalAlternateWidths,
		FullWidths,
		HalfWidths,
		AlternateHalfWidths, 
		ThirdWidths,
		QuarterWidths,
	};
}
