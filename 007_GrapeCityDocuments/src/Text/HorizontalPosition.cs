/*
 * Lists horizontal placement options relative to the character, paragraph, content or margin, plus
 * fixed positions.
 */
namespace GrapeCity.Documents.Text
{
	public enum HorizontalPosition
	{
		/// <summary>
		/// Zero, so CharCenter is the default value.
		/// </summary>
		CharCenter = 0,
		CharLeftIn,
		CharLeftOut,
		CharRightIn,
		CharRightOut,
		ParagraphLeftIn,
		ParagraphLeftOut,
		ParagraphCenter,
		ParagraphRightIn,
		ParagraphRightOut,
		ContentLeftIn,
		ContentLeftOut,
		ContentCenter,
		ContentRightIn,
		ContentRightOut,
		MarginLeftIn,
		MarginLeftOut,
		MarginCenter,
		MarginRightIn,
		MarginRightOut,
		FixedLeft,
		FixedCenter,
		FixedRight,
	}
}
