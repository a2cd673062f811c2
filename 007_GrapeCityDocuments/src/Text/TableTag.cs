/*
 * Enumerates known OpenType table tags with explicit numbers from 1, keeping Unknown at 0 so a
 * default TableTag reads as Unknown.
 */
using System;

namespace GrapeCity.Documents.Text
{
	/// <summary>
	/// Enum containing tags of all known OpenType tables.
	/// </summary>
	public enum TableTag
	{
		/// <summary>
		/// Unknown table tag.
		/// </summary>
		Unknown = 0,
		/// <summary>
		/// Explicit values fix each member's number, so inserting or reordering members leaves
		/// existing values unchanged.
		/// </summary>
		BASE = 1,
		CBDT = 2,
		CBLC = 3,
		CFF = 4,
		CFF2 = 5,
		COLR = 6,
		CPAL = 7,
		EBDT = 8,
		EBLC = 9,
		EBSC = 10,
		GDEF = 11,
		GPOS = 12,
		GSUB = 13,
		HVAR = 14,
		JSTF = 15,
		LTSH = 16,
		MERG = 17,
		OS2 = 18,
		STAT = 19,
		SVG = 20,
		VDMX = 21,
		VORG = 22,
		VVAR = 23,
		cmap = 24,
		cvt = 25,
		fpgm = 26,
		fvar = 27,
		gasp = 28,
		glyf = 29,
		hdmx = 30,
		head = 31,
		hhea = 32,
		hmtx = 33,
		kern = 34,
		loca = 35,
		maxp = 36,
		name = 37,
		post = 38,
		prep = 39,
		sbix = 40,
		vhea = 41,
		vmtx = 42,
		/// <summary>
		/// Numbering continues after vmtx at 42, running from 43 to 51 through JstfSubs.
		/// </summary>
		CpalDraw = 43,
		GlyfDraw = 44,
		EblcPpem = 45,
		KernSubs = 46,
		BaseSubs = 47,
		GdefSubs = 48,
		GposSubs = 49,
		GsubSubs = 50,
		JstfSubs = 51,
    }
}
