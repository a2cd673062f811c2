using System;

namespace GrapeCity.Documents.Text
{
	/// <summary>
	/// XR, XL and XM share the two bits of ArabicJoiningMask, and XN is zero. Mask first and then
	/// compare, because HasFlag(XN) is always true.
	/// </summary>
	[Flags]
	public enum GlyphFlags
	{
		None = 0,

		ClusterStart = 0x1,
		RunStart = 0x2,
		GsubRunStart = 0x4,
		GposRunStart = 0x8,
		BreakGposContext = 0x10,

		Vertical = 0x20,

		//Valid only for vertical text.
		//Different meaning in horizontal text (see IsInlineObject).
		Sideways = 0x40,

		NoKerning = 0x80,

		XN = 0,
		XR = 0x100,
		XL = 0x200,
		XM = XL | XR,
		ArabicJoiningMask = XM,

		//Valid only for horizontal text.
		//Different meaning in vertical text (see Sideways).
		IsInlineObject = 0x400,

		IsTab = 0x800,

		/// <summary>
		/// The baseline and class values are also two-bit fields, read through BaselineMask or
		/// ClassMask rather than as single flags.
		/// </summary>
		RomanBaseline = 0,
		IdeographicBaseline = 0x1000,
		MathBaseline = 0x2000,
		HangingBaseline = 0x3000,
		BaselineMask = 0x3000,

		OtherClass = 0,
		BaseClass = 0x4000,
		LigatureClass = 0x8000,
		MarkClass = BaseClass | LigatureClass,
		ClassMask = MarkClass,

		NoAdvance = 0x10000,
		TabWithAlignment = 0x20000,

		EmulatedUpright = 0x40000,

		ConditionalHyphen = 0x80000,

		JDWhitespace = 0x100000,

		//Cleared in jd mode when line should be broken after JD boundary.
		//Used to avoid breaking between JD boundary glyphs that cannot break after ending glyph
		//and cannot break before the next glyph.
		NoLine = 0x200000,

		//Set if this comes from "short" ruby element
		ShortLine = 0x400000,

		//Set if this comes from "wide" ruby element
		WideLine = 0x800000,
	}
}
