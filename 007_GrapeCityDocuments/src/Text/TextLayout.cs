/*
 * Runs the per-code-point analysis of a text layout, filling arrays that run parallel to
 * CodePoints with general categories, packed CodePointFlags and line-breaking classes for indices
 * below TotalCodePoints. ComputeCodePointFlags walks the text once and keeps a small sliding
 * window of East Asian classes, grapheme and word properties, and pictographic state. From that
 * window it clears the WordStart and GraphemeStart bits that GetCodePointFlags sets on every code
 * point, and in vertical text it adds orientation bits. ResolveAmbiguousLineBreakingClasses reads
 * both CodePointFlagValues and GeneralCategories, so ComputeGeneralCategories and
 * ComputeCodePointFlags must run before it.
 */
using System.Collections.Generic;
using Q = GrapeCity.Documents.Buffers;

namespace GrapeCity.Documents.Text
{
	public partial class TextLayout
	{
		#region fields

		const int ByteMask = 255;
		const int PackedBit12 = 4096;
		const int PackedBit13 = 8192;
		const int PackedBits12And13 = 12288;
		const int PackedBit14 = 16384;

		readonly short[] ShortBuffer;
		readonly List<PendingEdit> Spans;
		readonly ClusterInfo[] Clusters;

		/// <summary>
		/// Each element corresponds to each Unicode codepoint. 
		/// </summary>
		int[] CodePoints;
		TextFormat[] CodePointFormats;
		BidiClass[] BidiClasses;
		byte[] BidiLevels;
		uint[] PackedFlags;
		uint[] Weights;
		/// <summary>
		/// Each element corresponds to each Unicode codepoint. 
		/// </summary>
		GeneralCategory[] GeneralCategories;
		/// <summary>
		/// Each element corresponds to each Unicode codepoint. 
		/// </summary>
		CodePointFlags[] CodePointFlagValues;
		/// <summary>
		/// Each element corresponds to each Unicode codepoint. 
		/// </summary>
		LineBreakingClass[] LineBreakClasses;
		ScriptCode[] ScriptCodes;
		ScriptCode[] ResolvedScriptCodes;
		ScriptTag[] ScriptTags;
		GlyphInfo[] Glyphs;
		GlyphRun[] GlyphRuns;

		readonly List<TextLine> Lines;
		/// <summary>
		/// Bound used by every analysis loop here; the per-code-point arrays are read and written
		/// only at indices 0 to TotalCodePoints-1, not by their own lengths.
		/// </summary>
		int TotalCodePoints;
		int TextLength;
		int ChangeCount;
		readonly TextFormat DefaultFormat;
		List<TextFormat> Formats;
		readonly List<Inline> Inlines;
		List<InlineObject> InlineObjects;
		List<AnchoredObject> AnchoredObjects;
		FontCollection Fonts;

		FontFallbackScope ActiveFallbackScope;

		/// <summary>
		/// Selects the tailoring table in ComputeLineBreakClasses: EastAsianExcel uses the
		/// break-after flags, any other value uses the break-before flags.
		/// </summary>
		TextExtensionStrategy extensionStrategy;

		/// <summary>
		/// When left at its default value, ComputeLineBreakClasses stores raw line-breaking classes
		/// with no tailoring.
		/// </summary>
		LineBreakingRules LineBreaking;

		/// <summary>
		/// The Simplified value turns ComputeCodePointFlags onto its transform path, which skips
		/// the look-ahead and joins only l/l and u/u pairs.
		/// </summary>
		WordBoundaryRules WordBoundary;

		float Dpi;
		float MaxHeight;
		bool DisableSystemFonts;
		bool IsSimplified;
		bool HasTabs;
		bool IsTrimmed;
		bool WrapEnabled;
		bool IsVertical;
		bool IsRightToLeft;
		bool LoadMinimalTables;
		bool HasAnchors;
		bool HasMissingGlyphs;
		bool ExtendLastRunToEnd;
		bool IsSideways;
		bool ForceWrap;
		bool HasTrimming;
		bool IsCompleted;
		bool IsMeasured;

		List<KashidaRecord> Segments;
		List<int> BreakPositions;
		List<int> LineBreaks;

		float? ExplicitWidth;
		float? ExplicitHeight;
		List<ObjectRect> ObjectRects;
		List<TabStop> TabStops;

		float? LeftMargin;
		float? RightMargin;
		float? Indent;
		float? Baseline;

		float LineSpacing;
		float ParagraphSpacing;
		float OffsetX;
		float OffsetY;
		float Tolerance;
		float EmSize;
		float Ascent;
		float Descent;
		float Gap;
		float Scale;

		FlowDirection Flow;
		ParagraphAlignment Paragraph;
		TextAlignment Alignment;
		int MaxLines;
		int LineCountLimit;
		int Index;
		TrimmingGranularity TrimmingMode;
		TrimmingGranularity TrimmingFallback;
		WrapMode Wrap;

		float WidthLimit;
		float HeightLimit;
		float CaretOffset;
		float EllipsisWidth;
		float EllipsisOffset;
		float SnapX;
		float SnapY;
		float ScaleX;
		float ScaleY;
		float MinX;
		float MinY;
		float MaxY;

		bool IsEllipsized;
		bool HasOverflow;
		bool IsLocked;
		bool IsValid;
		bool IsReady;
		bool isRightToLeft;
		bool IsFrozen;
		/// <summary>
		/// Read by ComputeCodePointFlags to decide whether Sideways and UprightIfTransformed bits
		/// are added.
		/// </summary>
		bool IsVertical2;
		bool IsCached;
		bool IsWrapped;
		bool IsEnabled;
		bool IsInitialized;

		#endregion

		#region code point analysis

		/// <summary>
		/// Stores one category per code point; ResolveAmbiguousLineBreakingClasses later reads it
		/// for SA code points.
		/// </summary>
		void ComputeGeneralCategories()
		{
			int codepointCount = TotalCodePoints;
			GeneralCategory[] l_GC = GeneralCategories;

			int[] cp = CodePoints;

			for (int i = 0; i < codepointCount; i++)
			{
				l_GC[i] = Q.CharacterProperties.GetGeneralCategory(cp[i]);
			}
		}

		/// <summary>
		/// Fills CodePointFlagValues in one forward pass. Each entry starts from GetCodePointFlags,
		/// and the boundary bits are then cleared wherever the previous and current classes join.
		/// </summary>
		void ComputeCodePointFlags()
		{
			CodePointFlags[] l_CF = CodePointFlagValues;

			int[] l_CP = CodePoints;
			int codePointCount = TotalCodePoints;

			// Index 0 is read unconditionally, so this needs at least one code point.
			int cp = l_CP[0];
			bool isVertical = IsVertical2;
			bool isTransform = WordBoundary == GrapeCity.Documents.Text.WordBoundaryRules.Simplified;
			bool variationSequence = false;

			Q.GraphemeBreakClass wordBreakClass = Q.CharacterProperties.GetGraphemeBreakClass(cp);
			Q.GraphemeBreakProperty gcbCategory = Q.CharacterProperties.GetWordBreakClass(cp);

			Q.EastAsianClass eb2 = Q.CharacterProperties.GetEastAsianClass(cp, isTransform);

			// The slot before the first code point holds v, so the first comparison has a
			// placeholder for its previous class.
			Q.EastAsianClass eb1 = Q.EastAsianClass.v;


			CodePointFlags flags = GetCodePointFlags(cp);
			InlineObject co = null;
			// Code point 0 gets the same inline-object and orientation handling as the loop below,
			// but it can never lose its boundary bits.
			if (Q.CharacterProperties.IsObjectReplacement(cp))
			{
				co = GetInlineObjectAt(0);
				if (co != null)
					flags |= GrapeCity.Documents.Text.CodePointFlags.InlineObject;
			}

			if (isVertical)
			{
				if (co == null)
				{
					flags |= GetSidewaysFlags(cp);
				}
				else if (co.SidewaysInVerticalText)
					flags |= GrapeCity.Documents.Text.CodePointFlags.Sideways;
			}

			l_CF[0] = flags;
			// State carried between iterations: the count of consecutive previous code points with
			// property m, and two flags for the b, d, c grapheme-class sequence.
			int regionalIndicatorCount = 0;
			bool awaitingCombiningZWJ = false;
			bool awaitingEmPresen = false;

			bool wasExtPict = (flags & GrapeCity.Documents.Text.CodePointFlags.ExtendedPictographic) != 0;

			for (int i = 1; i < codePointCount; i++)
			{
				cp = l_CP[i];

				Q.GraphemeBreakProperty gcbPrev = gcbCategory;
				gcbCategory = Q.CharacterProperties.GetWordBreakClass(cp);

				Q.GraphemeBreakClass line_wordBreakClass = wordBreakClass;
				wordBreakClass = Q.CharacterProperties.GetGraphemeBreakClass(cp);

				// The window shifts by one: eb_2 is the class two back, eb1 is the previous class
				// and eb2 is the current one.
				Q.EastAsianClass eb_2 = eb1;
				eb1 = eb2;

				eb2 = Q.CharacterProperties.GetEastAsianClass(cp, isTransform);


				// eb_P1 becomes the class of the first later code point that is not combining, or
				// v when there is none or when on the transform path.
				Q.EastAsianClass eb_P1 = Q.EastAsianClass.v;
				if (!isTransform)
				{
					for (int j = i + 1; j < codePointCount; j++)
					{
						eb_P1 = Q.CharacterProperties.GetEastAsianClass(l_CP[j], false);

						if (!IsCombiningCategory(eb_P1))
						{
							break;
						}
					}
				}


				flags = GetCodePointFlags(cp);
				var wasExtPict2 = wasExtPict;
				wasExtPict = (flags & GrapeCity.Documents.Text.CodePointFlags.ExtendedPictographic) != 0;
				co = null;
				if (Q.CharacterProperties.IsObjectReplacement(cp))
				{
					co = GetInlineObjectAt(i);
					if (co != null)
						flags |= GrapeCity.Documents.Text.CodePointFlags.InlineObject;
				}

				// regionalIndicatorCount counts how many m code points directly precede this one;
				// an odd count means the current code point pairs with the last of them.
				if (gcbPrev == Q.GraphemeBreakProperty.m)
				{
					regionalIndicatorCount++;
				}
				else
					regionalIndicatorCount = 0;

				// A zero previous class followed by m never starts a word.
				if (eb1 == 0 && eb2 == Q.EastAsianClass.m)
				{
					flags &= ~GrapeCity.Documents.Text.CodePointFlags.WordStart;
				}
				else if (!IsIgnorableCategory(eb1) && !IsIgnorableCategory(eb2))
				{
					if (!isTransform)
					{
						if ((eb1 == Q.EastAsianClass.w && wasExtPict) || (eb1 == Q.EastAsianClass.u && eb2 == Q.EastAsianClass.u))
						{
							flags &= ~GrapeCity.Documents.Text.CodePointFlags.WordStart;
						}
						else if (IsCombiningCategory(eb2))
						{
							flags &= ~GrapeCity.Documents.Text.CodePointFlags.WordStart;
							eb2 = eb1;
							eb1 = eb_2;
						}
						else if (IsHangulJamoClass(eb1) &&
							(IsHangulJamoClass(eb2) || eb2 == Q.EastAsianClass.r ||
							((eb2 == Q.EastAsianClass.o || IsPrefixClass(eb2)) && IsHangulJamoClass(eb_P1))))
						{
							flags &= ~GrapeCity.Documents.Text.CodePointFlags.WordStart;
						}
						else if (IsHangulJamoClass(eb_2) && (eb1 == Q.EastAsianClass.o || IsPrefixClass(eb1)) && IsHangulJamoClass(eb2))
						{
							flags &= ~GrapeCity.Documents.Text.CodePointFlags.WordStart;
						}
						else if (eb1 == Q.EastAsianClass.j &&
							(eb2 == Q.EastAsianClass.t || (eb2 == Q.EastAsianClass.b && eb_P1 == Q.EastAsianClass.j)))
						{
							flags &= ~GrapeCity.Documents.Text.CodePointFlags.WordStart;
						}
						else if (eb_2 == Q.EastAsianClass.j && eb1 == Q.EastAsianClass.b && eb2 == Q.EastAsianClass.j)
						{
							flags &= ~GrapeCity.Documents.Text.CodePointFlags.WordStart;
						}
						else if (eb1 == Q.EastAsianClass.r &&
							(eb2 == Q.EastAsianClass.r || IsHangulJamoClass(eb2) ||
							((eb2 == Q.EastAsianClass.p || IsPrefixClass(eb2)) && eb_P1 == Q.EastAsianClass.r)))
						{
							flags &= ~GrapeCity.Documents.Text.CodePointFlags.WordStart;
						}
						else if (eb_2 == Q.EastAsianClass.r && (eb1 == Q.EastAsianClass.p || IsPrefixClass(eb1)) && eb2 == Q.EastAsianClass.r)
						{
							flags &= ~GrapeCity.Documents.Text.CodePointFlags.WordStart;
						}
						else if (eb1 == Q.EastAsianClass.k &&
							eb2 == Q.EastAsianClass.k)
						{
							flags &= ~GrapeCity.Documents.Text.CodePointFlags.WordStart;
						}
						else if (eb2 == Q.EastAsianClass.f &&
							(IsHangulJamoClass(eb1) || eb1 == Q.EastAsianClass.r || eb1 == Q.EastAsianClass.k || eb1 == Q.EastAsianClass.f))
						{
							flags &= ~GrapeCity.Documents.Text.CodePointFlags.WordStart;
						}
						else if (eb1 == Q.EastAsianClass.f &&
							(IsHangulJamoClass(eb2) || eb2 == Q.EastAsianClass.r || eb2 == Q.EastAsianClass.k))
						{
							flags &= ~GrapeCity.Documents.Text.CodePointFlags.WordStart;
						}
						else if ((regionalIndicatorCount & 1) != 0 && eb2 == Q.EastAsianClass.s)
						{
							flags &= ~GrapeCity.Documents.Text.CodePointFlags.WordStart;
						}
					}
					else if ((eb1 == Q.EastAsianClass.l && eb2 == Q.EastAsianClass.l) ||
						(eb1 == Q.EastAsianClass.u && eb2 == Q.EastAsianClass.u))
					{
						flags &= ~GrapeCity.Documents.Text.CodePointFlags.WordStart;
					}
				}

				// line_wordBreakClass is the previous code point's class. A b arms the first
				// state, d code points keep it, and a following c moves to the second state, which
				// c or d code points keep.
				if (line_wordBreakClass == Q.GraphemeBreakClass.b)
				{
					awaitingCombiningZWJ = true;
					awaitingEmPresen = false;
				}
				else if (awaitingCombiningZWJ && line_wordBreakClass != Q.GraphemeBreakClass.d)
				{
					awaitingCombiningZWJ = false;
					if (line_wordBreakClass == Q.GraphemeBreakClass.c)
						awaitingEmPresen = true;
				}
				else if (awaitingEmPresen &&
					line_wordBreakClass != Q.GraphemeBreakClass.d &&
					line_wordBreakClass != Q.GraphemeBreakClass.c)
				{
					awaitingEmPresen = false;
				}

				bool noGraphemeBreak;
				// b followed by i never breaks. Any other pairing that involves b, i or the zero
				// value on either side breaks. The remaining pairs are decided by the rule table
				// below.
				if (gcbPrev == Q.GraphemeBreakProperty.b && gcbCategory == Q.GraphemeBreakProperty.i)
				{
					noGraphemeBreak = true;
				}
				else if (gcbPrev == Q.GraphemeBreakProperty.b ||
						 gcbCategory == Q.GraphemeBreakProperty.b ||
						 gcbPrev == Q.GraphemeBreakProperty.i ||
						 gcbCategory == Q.GraphemeBreakProperty.i ||
						 gcbPrev == 0 ||
						 gcbCategory == 0)
				{
					noGraphemeBreak = false;
				}
				else
				{
					// The awaitingEmPresen term joins a current b only after a b, d..., c
					// sequence, and the variationSequence term joins an ExtendedPictographic code
					// point after an r.
					noGraphemeBreak = (gcbPrev == Q.GraphemeBreakProperty.h && (gcbCategory == Q.GraphemeBreakProperty.h ||
															gcbCategory == Q.GraphemeBreakProperty.p ||
															gcbCategory == Q.GraphemeBreakProperty.j ||
															gcbCategory == Q.GraphemeBreakProperty.k)) ||
						   ((gcbPrev == Q.GraphemeBreakProperty.j || gcbPrev == Q.GraphemeBreakProperty.p) &&
								(gcbCategory == Q.GraphemeBreakProperty.p || gcbCategory == Q.GraphemeBreakProperty.o)) ||
						   ((gcbPrev == Q.GraphemeBreakProperty.k || gcbPrev == Q.GraphemeBreakProperty.o) &&
								gcbCategory == Q.GraphemeBreakProperty.o) ||
						   gcbCategory == Q.GraphemeBreakProperty.f ||
						   gcbCategory == Q.GraphemeBreakProperty.r ||
						   gcbCategory == Q.GraphemeBreakProperty.n ||
						   gcbPrev == Q.GraphemeBreakProperty.l ||
						   (awaitingEmPresen && wordBreakClass == Q.GraphemeBreakClass.b) ||
						   (variationSequence && gcbPrev == Q.GraphemeBreakProperty.r && wasExtPict) ||
						   ((regionalIndicatorCount & 1) != 0 && gcbCategory == Q.GraphemeBreakProperty.m);
				}

				// A code point inside a cluster takes the previous entry's orientation bits, so
				// the whole cluster is rotated the same way in vertical text.
				if (noGraphemeBreak)
				{
					flags &= ~GrapeCity.Documents.Text.CodePointFlags.GraphemeStart;
					if (isVertical)
						flags |= l_CF[i - 1] & (GrapeCity.Documents.Text.CodePointFlags.Sideways | GrapeCity.Documents.Text.CodePointFlags.UprightIfTransformed);
				}
				else if (isVertical)
				{
					// Inline objects use their own SidewaysInVerticalText setting instead of the
					// code point's vertical orientation.
					if (co == null)
					{
						flags |= GetSidewaysFlags(cp);
					}
					else if (co.SidewaysInVerticalText)
						flags |= GrapeCity.Documents.Text.CodePointFlags.Sideways;
				}

				// wasExtPict2 is the previous code point's flag. The state stays set across code
				// points whose previous property is f and resets on anything else.
				if (wasExtPict2)
				{
					variationSequence = true;
				}
				else if (gcbPrev != Q.GraphemeBreakProperty.f)
				{
					variationSequence = false;
				}

				l_CF[i] = flags;
			}
		}

		/// <summary>
		/// Classes for which ComputeCodePointFlags skips all pair rules when they appear on either
		/// side.
		/// </summary>
		static bool IsIgnorableCategory(Q.EastAsianClass a)
		{
			return a == Q.EastAsianClass.q
				|| a == 0
				|| a == Q.EastAsianClass.m;
		}

		/// <summary>
		/// Classes that ComputeCodePointFlags removes from the comparison window; they are also
		/// skipped by the look-ahead.
		/// </summary>
		static bool IsCombiningCategory(Q.EastAsianClass a)
		{
			return a == Q.EastAsianClass.g
			 || a == Q.EastAsianClass.h
			 || a == Q.EastAsianClass.w;
		}
		static bool IsHangulJamoClass(Q.EastAsianClass a)
		{
			return a == Q.EastAsianClass.l ||
					  a == Q.EastAsianClass.j;
		}
		static bool IsPrefixClass(Q.EastAsianClass a)
		{
			return a == Q.EastAsianClass.n ||
					 a == Q.EastAsianClass.t;
		}

		/// <summary>
		/// Every code point starts as both a grapheme start and a word start, and
		/// ComputeCodePointFlags clears those bits where it joins code points. Width, whitespace
		/// and separator bits are added from the character properties.
		/// </summary>
		static CodePointFlags GetCodePointFlags(int cp)
		{
			var retVal = GrapeCity.Documents.Text.CodePointFlags.GraphemeStart | GrapeCity.Documents.Text.CodePointFlags.WordStart;
			// d gives NeutralWidth, b and f give Wide|EastAsian, c gives Narrow|EastAsian, e gives
			// Narrow, and any other width adds nothing.
			switch (Q.CharacterProperties.GetEastAsianWidth(cp))
			{
				case Q.EastAsianWidth.d:
					retVal |= GrapeCity.Documents.Text.CodePointFlags.NeutralWidth;
					break;
				case Q.EastAsianWidth.b:
				case Q.EastAsianWidth.f:
					retVal |= GrapeCity.Documents.Text.CodePointFlags.Wide | GrapeCity.Documents.Text.CodePointFlags.EastAsian;
					break;
				case Q.EastAsianWidth.c:
					retVal |= GrapeCity.Documents.Text.CodePointFlags.Narrow | GrapeCity.Documents.Text.CodePointFlags.EastAsian;
					break;
				case Q.EastAsianWidth.e:
					retVal |= GrapeCity.Documents.Text.CodePointFlags.Narrow;
					break;
			}

			if (Q.CharacterProperties.IsWhiteSpace(cp))
			{
				retVal |= GrapeCity.Documents.Text.CodePointFlags.Whitespace;
			}
			if (Q.CharacterProperties.IsNewlineOrSeparator(cp))
			{
				retVal |= GrapeCity.Documents.Text.CodePointFlags.HiddenWhitespace;
			}
			if (Q.CharacterProperties.IsTab(cp))
			{
				retVal |= GrapeCity.Documents.Text.CodePointFlags.Tabulation;
			}
			if (Q.CharacterProperties.IsLineSeparator(cp))
			{
				retVal |= GrapeCity.Documents.Text.CodePointFlags.LineSeparator;
			}
			if (Q.CharacterProperties.IsParagraphSeparator(cp))
			{
				// A paragraph separator is marked KeepWithNext.
				retVal |= GrapeCity.Documents.Text.CodePointFlags.KeepWithNext;
			}
			if (Q.CharacterProperties.IsIdeographicVariant(cp))
			{
				retVal |= GrapeCity.Documents.Text.CodePointFlags.ExtendedPictographic;
			}

			return retVal;
		}

		#endregion
		#region utilities

		/// <summary>
		/// R gives Sideways, Tr gives Sideways|UprightIfTransformed, and every other orientation
		/// gives None.
		/// </summary>
		static CodePointFlags GetSidewaysFlags(int cp)
		{
			var orientation = Q.CharacterProperties.GetVerticalOrientation(cp);
			if (orientation == VerticalOrientation.R)
			{
				return GrapeCity.Documents.Text.CodePointFlags.Sideways;
			}

			if (orientation == VerticalOrientation.Tr)
			{
				return GrapeCity.Documents.Text.CodePointFlags.Sideways | GrapeCity.Documents.Text.CodePointFlags.UprightIfTransformed;
			}

			return GrapeCity.Documents.Text.CodePointFlags.None;
		}
		#endregion

		/// <summary>
		/// Only entries without the NeutralWidth bit are changed. Their mask comes from a backward
		/// scan and, if needed, a forward scan, and it is ORed into the entry.
		/// </summary>
		protected virtual void ResolveAmbiguousEastAsianWidths(CodePointFlags[] cpFlags, int length)
		{
			for (int i = 0; i < length; i++)
			{
				CodePointFlags mask = cpFlags[i] & GrapeCity.Documents.Text.CodePointFlags.NeutralWidth;
				if (mask == GrapeCity.Documents.Text.CodePointFlags.None)
				{
					// For i == 0 the backward loop does not run, mask stays NeutralWidth and the
					// forward scan follows.
					int j = i - 1;
					mask = GrapeCity.Documents.Text.CodePointFlags.NeutralWidth;
					for (; j >= 0; j--)
					{
						mask = cpFlags[j] & GrapeCity.Documents.Text.CodePointFlags.NeutralWidth;
						if (mask != GrapeCity.Documents.Text.CodePointFlags.Wide)
							break;
					}
					// The forward scan keeps the first later masked value that is neither None nor
					// Wide. If none is found, NeutralWidth is ORed in.
					if (mask == GrapeCity.Documents.Text.CodePointFlags.NeutralWidth)
					{
						j = i + 1;
						for (; j < length; j++)
						{
							CodePointFlags nextMask = cpFlags[j] & GrapeCity.Documents.Text.CodePointFlags.NeutralWidth;
							if (nextMask != GrapeCity.Documents.Text.CodePointFlags.None && nextMask != GrapeCity.Documents.Text.CodePointFlags.Wide)
							{
								mask = nextMask;
								break;
							}
						}
					}

					cpFlags[i] |= mask;
				}
			}
		}

		/// <summary>
		/// Writes one class per code point, then changes hyphen-minus to BA inside runs whose
		/// format asks for it. ResolveAmbiguousLineBreakingClasses still has to map AI, XX, CJ and
		/// SA afterwards.
		/// </summary>
		void ComputeLineBreakClasses()
		{
			LineBreakingClass[] l_LC = LineBreakClasses;
			int[] i_CP = CodePoints;
			int codePointCount = TotalCodePoints;

			if (LineBreaking == default(LineBreakingRules))
			{
				for (int i = 0; i < codePointCount; i++)
				{
					l_LC[i] = Q.CharacterProperties.GetLineBreakingClass(i_CP[i]);
				}
			}
			else
			{
				bool[] strictTailorings;
				if (extensionStrategy == TextExtensionStrategy.EastAsianExcel)
				{
					strictTailorings = Q.CharacterProperties.GetBreakAfterFlags();
				}
				else
				{
					strictTailorings = Q.CharacterProperties.GetBreakBeforeFlags();
				}
				
				LineBreakingClass chClass;
				for (int i = 0; i < codePointCount; i++)
				{
					int cp = i_CP[i];
					// The vertical bar is always stored as AL on the tailored path, whatever the
					// table says.
					if (cp == (int)'|')
					{
						l_LC[i] = LineBreakingClass.AL;
						continue;
					}

					chClass = Q.CharacterProperties.GetLineBreakingClass(cp);
					// The table is indexed by class number, and a false entry turns that class
					// into AL; for example, a class whose entry is false breaks like ordinary
					// letters.
					l_LC[i] = strictTailorings[(int)chClass] ? chClass : LineBreakingClass.AL;
				}
			}


			//Now check TextFormat.TreatHyphenMinusAsHyphen == true and break these
			//hyphens (from hyphen minus to hyphen).
			var runs = Inlines;
			for (int i = 0; i < runs.Count; i++)
			{
				if (runs[i] is TextRun)
				{
					var run = (TextRun)runs[i];
					// A run without its own format uses DefaultFormat's TreatHyphenMinusAsHyphen
					// setting.
					var tf = run.Format ?? DefaultFormat;
					int end = run.CodePointCount;

					if (tf.TreatHyphenMinusAsHyphen && end > 0)
					{
						int startCP = run.CodePointIndex;

						end += startCP;

						// The end > 0 test guards this do-while, which would otherwise touch one
						// code point of an empty run. It covers indices from CodePointIndex to
						// CodePointIndex + CodePointCount - 1.
						do
						{
							if (i_CP[startCP] == '-')
								l_LC[startCP] = LineBreakingClass.BA;
							startCP++;
						} while (startCP < end);
					}
				}
			}
		}
		


		/// <summary>
		/// Rewrites, in place, the classes that need context. It reads CodePointFlagValues and
		/// GeneralCategories, so both must already be filled for the first length entries.
		/// </summary>
		protected virtual void ResolveAmbiguousLineBreakingClasses(LineBreakingClass[] lbClasses,
			int length)
		{
			CodePointFlags[] l_CF = CodePointFlagValues;

			for (int i = 0; i < length; i++)
			{
				LineBreakingClass breakingClass = lbClasses[i];
				switch (breakingClass)
				{
					// An AI code point whose flags include Wide becomes ID, for example when
					// ResolveAmbiguousEastAsianWidths gave it Wide; otherwise it becomes AL.
					case LineBreakingClass.AI:
						breakingClass = (l_CF[i] & GrapeCity.Documents.Text.CodePointFlags.Wide) == GrapeCity.Documents.Text.CodePointFlags.Wide ?
							LineBreakingClass.ID : LineBreakingClass.AL;
						break;
					// The SG class itself is not changed, although it is still written back below.
					case LineBreakingClass.SG:
						Q.FontValidator.av();
						break;
					case LineBreakingClass.XX:
						breakingClass = LineBreakingClass.AL;
						break;
					case LineBreakingClass.CJ:
						breakingClass = LineBreakingClass.NS;
						break;
					case LineBreakingClass.SA:
						var gc = GeneralCategories[i];
						//LB1: SA==only CM if you are General_Category Mn or Mc 
						breakingClass = (gc == GeneralCategory.Mn || gc == GeneralCategory.Mc) ?
							LineBreakingClass.CM :
							LineBreakingClass.AL;
						break;
					// Every other class skips the write-back and keeps its stored value.
					default:
						continue;
				}
				lbClasses[i] = breakingClass;
			}
		}

	}
}
