/*
 * Bit flags for inline objects: a sideways bit and two break-rule fields.
 */
using System;

namespace GrapeCity.Documents.Text
{
	[Flags]
	public enum InlineObjectFlags
	{
		None = 0,

		//Valid only for vertical text.
		SidewaysInVerticalText = 0x1,

		/// <summary>
		/// Zero, so it does not restrict breaking in either field.
		/// </summary>
		CanBreak = 0x0,
		MayNotBreakBefore = 0x10,
		MustBreakBefore = 0x20,
		BreakBeforeMask = 0x30,

		MayNotBreakAfter = 0x40,
		MustBreakAfter = 0x80,
		BreakAfterMask = 0xc0,
	}
}
