/*
 * Maps selected character ranges of a page's text lines onto the show-text operators that draw
 * them, then edits the page's operator list to replace, remove or restyle that text. Build cuts
 * each line into selected fragments and the unselected gaps between them, and groups the lines by
 * angle. It then walks every operator and records, as FragmentEntry objects, the operator
 * positions whose glyph bounds match fragment bounds. ReplaceText, ApplyKerning and
 * ApplyRenderingAttrs all need those entries, so Build must run first. Each of them edits the list
 * in place. After every insert or removal, the stored positions of later entries, planned
 * locations and pending positions are shifted so they still point at the right operators.
 */
using GrapeCity.Documents.ColorSpaces;
using GrapeCity.Documents.Common;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Pdf;
using GrapeCity.Documents.Pdf.Operators;
using GrapeCity.Documents.Pdf.Recognition.TextReplaceMap;
using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.TextMap;
using GrapeCity.Documents.Pdf.Text;
using GrapeCity.Documents.Text;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Numerics;

namespace GrapeCity.Documents.Fonts {
	internal partial class TextRunMapper
	{
		/// <summary>
		/// Only Build creates instances. The page is kept so that later calls can reach its
		/// operator list, its owner document and its resources.
		/// </summary>
		private TextRunMapper(PageTextMap pdfPage)
		{
			this.Page = pdfPage;
		}

		/// <summary>
		/// Builds the record for length characters starting at start inside run runIndex. Its
		/// rectangle comes from that run's GetRangeRect, and MarkReplacedRuns later compares that
		/// rectangle against operator glyph bounds.
		/// </summary>
		private static RunFragmentFragment CreateRunPart(ColorSpaces.TextLine rf, int runIndex, int start, int length)
		{
			RectangleF boundsByIndex = rf[runIndex].GetRangeRect(start, length);
			return new RunFragmentFragment
			{
				RunFragmentIndex = runIndex,
				BoundsR = boundsByIndex,
				StartIndexInRunFragment = start,
				Length = length
			};
		}

		/// <summary>
		/// Builds a fragment for line characters start through start+length-1, with one part per
		/// run it touches. Left comes from the first part and Width is the sum of all part widths.
		/// Example: with runs of 3 and 4 characters, start 2 and length 3, FindChar gives run 0
		/// index 2 and run 1 index 1. That yields part (run 0, 2, 1) and part (run 1, 0, 2).
		/// </summary>
		private static TextFragment CreateFragment(ColorSpaces.TextLine rf, int start, int length)
		{
			TextFragment fragment = new TextFragment();
			int firstRun;
			int firstIndex;
			rf.FindChar(start, out firstRun, out firstIndex);
			// A negative length is replaced by the whole line's CharCount, whatever start is.
			if (length < 0)
			{
				length = rf.CharCount;
			}
			int lastRun;
			int lastIndex;
			rf.FindChar(start + length - 1, out lastRun, out lastIndex);
			// When both ends fall in one run, the part length is lastIndex - firstIndex + 1, so
			// the end character is included.
			if (firstRun == lastRun)
			{
				RunFragmentFragment part = TextRunMapper.CreateRunPart(rf, firstRun, firstIndex, lastIndex - firstIndex + 1);
				fragment.RunFragments.Add(part);
				fragment.Left = part.BoundsR.X;
				fragment.Width += part.BoundsR.Width;
			}
			else
			{
				// For several runs: the first run goes from firstIndex to its end, any middle runs
				// are taken whole, and the last run runs from 0 through lastIndex.
				RunFragmentFragment part = TextRunMapper.CreateRunPart(rf, firstRun, firstIndex, rf[firstRun].Count - firstIndex);
				fragment.RunFragments.Add(part);
				fragment.Left = part.BoundsR.X;
				fragment.Width += part.BoundsR.Width;
				for (int i = firstRun + 1; i < lastRun; i++)
				{
					part = TextRunMapper.CreateRunPart(rf, i, 0, rf[i].Count);
					fragment.RunFragments.Add(part);
					fragment.Width += part.BoundsR.Width;
				}
				part = TextRunMapper.CreateRunPart(rf, lastRun, 0, lastIndex + 1);
				fragment.RunFragments.Add(part);
				fragment.Width += part.BoundsR.Width;
			}
			return fragment;
		}

		/// <summary>
		/// Throws ArgumentException when the page has no operator list, and returns null when the
		/// normalized fragment has no entries. Otherwise it returns a mapper whose fragments
		/// already carry their operator entries.
		/// </summary>
		public static TextRunMapper Build(PageTextMap pdfPage, TextMapFragment fragment)
		{
			TextRunMapper.ReplacementVisitor visitor = new TextRunMapper.ReplacementVisitor();
			if (pdfPage.Operators == null)
			{
				throw new ArgumentException();
			}
			// Normalize runs before the count check, so a fragment that normalizes to nothing
			// yields null rather than an empty mapper.
			fragment = fragment.Normalize(pdfPage);
			if (fragment.Count <= 0)
			{
				return null;
			}
			visitor.Owner = new TextRunMapper(pdfPage);
			TextFragment previous = null;
			int i = 0;
			// Each pass of this loop builds one RunGroup from the consecutive fragment entries
			// that share a LineIndex. Only the inner loop advances i.
			while (i < fragment.Count)
			{
				TextRunMapper.LineMatcher matcher = new TextRunMapper.LineMatcher();
				RunGroup group = new RunGroup
				{
					LineIndex = fragment[i].LineIndex
				};
				matcher.Line = pdfPage[group.LineIndex];
				// HasSameBaseline compares only angles, so every text line at the same angle joins
				// the same LineGroup.
				LineGroup line = visitor.Owner.Lines.FirstOrDefault(new Func<LineGroup, bool>(matcher.HasSameBaseline));
				if (line == null)
				{
					line = new LineGroup
					{
						Angle = matcher.Line.Transform.Angle
					};
					visitor.Owner.Lines.Add(line);
				}
				line.Add(group);
				TextFragment part;
				// next is the first character of the current line not yet covered by a fragment.
				int next = 0;
				while (i < fragment.Count && group.LineIndex == fragment[i].LineIndex)
				{
					TextLineFragment textLineFragment = fragment[i];
					// Characters between the previous selection and this one become an unselected
					// gap fragment. Example: a 10-character line with selections (2,3) and (7,1)
					// yields gap 0-1, selected 2-4, gap 5-6, selected 7, and trailing gap 8-9.
					if (textLineFragment.StartIndex > next)
					{
						part = TextRunMapper.CreateFragment(matcher.Line, next, textLineFragment.StartIndex - next);
						group.Add(part);
						previous = part;
					}
					part = TextRunMapper.CreateFragment(matcher.Line, textLineFragment.StartIndex, textLineFragment.Length);
					part.Selected = true;
					group.Add(part);
					// Links a selected fragment to its continuation. This happens when the
					// previous entry was an open-ended selection (negative length) on the line
					// just above. That fragment records this group and the index of the selection
					// just added, so overflowing replacement text can wrap here. The link only
					// forms when this selection starts at character 0; otherwise a gap fragment
					// has just become previous.
					if (previous != null && previous.Selected && i > 0 && fragment[i - 1].Length < 0 && fragment[i - 1].LineIndex == textLineFragment.LineIndex - 1)
					{
						previous.ContinuationLine = group;
						previous.ContinuationIndex = group.Count - 1;
					}
					previous = part;
					if (textLineFragment.Length < 0)
					{
						// For an open-ended selection, next becomes at least the line length, so
						// no trailing gap is added after it.
						next = textLineFragment.StartIndex + matcher.Line.CharCount;
					}
					else
					{
						next = textLineFragment.StartIndex + textLineFragment.Length;
					}
					i++;
				}
				// Unselected text after the last selection on the line becomes a trailing gap
				// fragment.
				int lineLength = matcher.Line.CharCount;
				if (next < lineLength)
				{
					part = TextRunMapper.CreateFragment(matcher.Line, next, lineLength - next);
					group.Add(part);
					previous = part;
				}
			}
			// The cache is keyed by operator instance, so GetGlyphBounds is computed at most once
			// per show-text operator during the walk.
			visitor.MetricsCache = new Dictionary<ShowTextBase, ShowTextBase.GlyphRunBounds>();
			// Visits each operator with its position. MarkReplacedRuns adds an entry to each
			// fragment whose run bounds match that operator's glyphs.
			OperatorList.Enumerate(pdfPage.Operators, new Func<PdfOperatorPosition, OperatorBase, bool>(visitor.MarkReplacedRuns));
			return visitor.Owner;
		}

		/// <summary>
		/// Calls action for each entry of each fragment, in Lines order, skipping fragments the
		/// filter rejects. The shift helpers rely on this to reach every recorded position.
		/// </summary>
		private void ForEachEntry(Action<TextFragment, FragmentEntry> action, Func<TextFragment, bool> filter = null)
		{
			foreach (LineGroup item in this.Lines)
			{
				foreach (RunGroup group in item)
				{
					foreach (TextFragment fragment in group)
					{
						if (filter == null || filter(fragment))
						{
							foreach (FragmentEntry arg in fragment.Entries)
							{
								action(fragment, arg);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Updates all entries after offset operators were inserted (positive) or removed
		/// (negative) at position. Entries shallower than position are ignored. Deeper or equal
		/// ones that compare after it, or equal to it when insertFragment is true, get the index at
		/// depth position.Length - 1 moved by offset.
		/// </summary>
		private void ShiftPositions(PdfOperatorPosition position, int offset, bool insertFragment)
		{
			TextRunMapper.PositionShifter shifter = new TextRunMapper.PositionShifter();
			shifter.Position = position;
			shifter.IncludeEqual = insertFragment;
			shifter.Delta = offset;
			this.ForEachEntry(new Action<TextFragment, FragmentEntry>(shifter.ShiftEntry), null);
		}

		/// <summary>
		/// Applies the same shifting rule to the planned insert locations. Null values stand for
		/// fragments that get no replacement and are skipped.
		/// </summary>
		private void ShiftLocations(Dictionary<TextFragment, TextRunMapper.GlyphRunState> locationsMap, PdfOperatorPosition position, int offset, bool insertFragment)
		{
			foreach (TextRunMapper.GlyphRunState location in locationsMap.Values)
			{
				if (location != null && location.Position.Length >= position.Length)
				{
					int compare = PdfOperatorPosition.Compare(location.Position, position);
					if (compare > 0 || (compare == 0 && insertFragment))
					{
						location.Position.Inc(offset, position.Length - 1);
					}
				}
			}
		}

		/// <summary>
		/// Applies the same shifting rule to pending positions. Unlike the other shift helpers, it
		/// stops at the first pending position shallower than position instead of skipping it, so
		/// later items in the list are left as they are.
		/// </summary>
		private void ShiftPendingPositions(List<TextRunMapper.PendingPosition> blocks, PdfOperatorPosition position, int offset, bool insertFragment)
		{
			foreach (TextRunMapper.PendingPosition pending in blocks)
			{
				if (pending.Position.Length < position.Length)
				{
					break;
				}
				int compare = PdfOperatorPosition.Compare(pending.Position, position);
				if (compare > 0 || (compare == 0 && insertFragment))
				{
					pending.Position.Inc(offset, position.Length - 1);
				}
			}
		}

		/// <summary>
		/// Turns one laid-out glyph into a PDF character code in an embedded font. It first asks
		/// the embedder's ap for the glyph. If that returns null, it calls aq with text for the
		/// glyph: the ellipsis character for an ellipsis glyph, the cluster's code points for a
		/// cluster start, and null otherwise.
		/// </summary>
		private TextRunMapper.GlyphInfoEntry CreateGlyphEntry(EldeRaDocument doc, GrapeCity.Documents.Text.TextLayout tl, GlyphInfo g, byte[] buf, bool forceUseAscentDescent)
		{
			GrapeCity.Documents.Text.Font font = tl.CodePointFormats[g.CodePointIndex].Font;
			FontBase fontHandler = doc.FontHandlers.GetFontHandler(font).Embedder;
			GlyphEntry glyph = fontHandler.ap(g.GlyphIndex, forceUseAscentDescent);
			if (glyph == null)
			{
				string cs;
				if (g.IsEllipsis)
				{
					cs = char.ConvertFromUtf32(tl.EllipsisCharCode);
				}
				else if (g.ClusterStart)
				{
					cs = BitFlags.FromCodePoints((IList<int>)tl.CodePoints, g.CodePointIndex, g.ExtraCodePointCount + 1);
				}
				else
				{
					cs = null;
				}
				glyph = fontHandler.aq(g.GlyphIndex, cs, forceUseAscentDescent);
			}
			TextRunMapper.GlyphInfoEntry entry = new TextRunMapper.GlyphInfoEntry();
			entry.CodePoint = tl.CodePoints[g.CodePointIndex];
			entry.Font = glyph.PdfFont;
			entry.IsWordBreak = false;
			// The advance is the glyph advance divided by UnitsPerEm, with the sign dropped.
			// Example: 1024 units in a 2048 units-per-em font gives 0.5.
			entry.Advance = Math.Abs((float)g.GlyphAdvance / (float)font.UnitsPerEm);
			// WriteCode fills buf and sets ByteCount, and the bytes are packed high byte first
			// into Code. Example: bytes 0x01, 0x2A give 0x012A. buf is four bytes long.
			glyph.WriteCode(buf, ref entry.ByteCount);
			entry.Code = 0u;
			for (int i = 0; i < entry.ByteCount; i++)
			{
				entry.Code <<= 8;
				entry.Code |= buf[i];
			}
			return entry;
		}

		/// <summary>
		/// Lays out s with a native font and converts each glyph through CreateGlyphEntry. Glyphs
		/// are taken by walking the linked list GlyphCount times. Returns null when the layout
		/// cannot be created or has no glyphs.
		/// </summary>
		private TextRunMapper.GlyphRun LayoutWithFont(string s, GrapeCity.Documents.Text.Font font, float fontSize, bool forceUseAscentDescent)
		{
			EldeRaDocument doc = this.Page.OwnerPage.Doc;
			GrapeCity.Documents.Text.TextLayout textLayout = this.CreateTextLayout(doc, font, s, forceUseAscentDescent);
			if (textLayout == null)
			{
				return null;
			}
			int glyphCount = textLayout.GlyphCount;
			if (glyphCount <= 0)
			{
				return null;
			}
			TextRunMapper.GlyphRun run = new TextRunMapper.GlyphRun();
			run.FontSize = fontSize;
			// One scratch buffer is reused for every glyph; each entry keeps only the packed Code
			// and ByteCount.
			byte[] buf = new byte[4];
			GlyphInfo glyphInfo = textLayout.GlyphLinkedList;
			for (int i = 0; i < glyphCount; i++)
			{
				TextRunMapper.GlyphInfoEntry item = this.CreateGlyphEntry(doc, textLayout, glyphInfo, buf, forceUseAscentDescent);
				run.Add(item);
				glyphInfo = glyphInfo.NextGlyph;
			}
			return run;
		}

		/// <summary>
		/// Encodes a single-character string in the page's existing PDF font. Returns null when the
		/// font has no code for it, or when the glyph has a non-positive width or CharIndex 0.
		/// Vertical fonts use the negated glyph height as the advance. The CodePoint field takes
		/// index, which callers pass as the code point itself.
		/// </summary>
		private TextRunMapper.GlyphInfoEntry CreatePdfGlyphEntry(GrapeCity.Documents.Pdf.Text.Font font, string s, int index)
		{
			uint code;
			int bytesInCode;
			if (!font.TryGetPdfCode(s, out code, out bytesInCode))
			{
				return null;
			}
			GrapeCity.Documents.Pdf.Text.Font.GlyphInfo2 glyph = font.Renderer.GetGlyph(code, bytesInCode);
			if (glyph.Width <= 0f || glyph.CharIndex == 0)
			{
				return null;
			}
			TextRunMapper.GlyphInfoEntry entry = new TextRunMapper.GlyphInfoEntry();
			entry.CodePoint = index;
			entry.Font = font;
			entry.IsWordBreak = glyph.IsWordSpace;
			entry.Advance = (font.IsVertical ? (-glyph.Height) : glyph.Width);
			entry.Code = code;
			entry.ByteCount = bytesInCode;
			return entry;
		}

		/// <summary>
		/// A positive width counts as usable. Otherwise, a positive Scale lets the owning font try
		/// to adjust the width to Scale * 1000, for example 500 for a Scale of 0.5. A Scale of zero
		/// or less fails.
		/// </summary>
		private bool HasUsableWidth(GrapeCity.Documents.Pdf.Text.Font.FontRenderer fi, GrapeCity.Documents.Pdf.Text.Font.GlyphInfo2 ge)
		{
			if (ge.Width > 0f)
			{
				return true;
			}
			if (ge.Scale <= 0f)
			{
				return false;
			}
			return fi.Owner.TryAdjustWidth(ge.Code, ge.Scale * 1000f);
		}

		/// <summary>
		/// Builds replacement glyphs that reuse the page's own font where possible. The direct path
		/// encodes every code point in that font and is tried only when the font's vertical flag
		/// equals forceUseAscentDescent. It is abandoned on the first character that has no code, a
		/// renderer using vertical metrics, a missing or index-0 glyph, empty bounds on a
		/// non-space, or an unusable width. Otherwise it lays the text out with the native font
		/// from FindNativeFont.
		/// </summary>
		private TextRunMapper.GlyphRun LayoutWithPdfFont(string s, GrapeCity.Documents.Pdf.Text.Font font, float fontSize, bool forceUseAscentDescent)
		{
			int[] codePoints = BitFlags.ToCodePoints(s);
			if (codePoints == null || codePoints.Length == 0)
			{
				return null;
			}
			TextRunMapper.GlyphRun run = new TextRunMapper.GlyphRun();
			run.FontSize = fontSize;
			if (font.IsVertical == forceUseAscentDescent)
			{
				bool allMapped = true;
				for (int i = 0; i < codePoints.Length; i++)
				{
					uint code;
					int bytesInCode;
					if (!font.TryGetPdfCode(BitFlags.FromCodePoints((IList<int>)codePoints, i, 1), out code, out bytesInCode))
					{
						allMapped = false;
						break;
					}
					if (font.Renderer.UsesVerticalMetrics)
					{
						allMapped = false;
						break;
					}
					GrapeCity.Documents.Pdf.Text.Font.GlyphInfo2 glyph = font.Renderer.GetGlyph(code, bytesInCode);
					if (glyph == null || glyph.CharIndex == 0 || (glyph.GlyphBounds.IsEmpty && !glyph.IsWordSpace) || !this.HasUsableWidth(font.Renderer, glyph))
					{
						allMapped = false;
						break;
					}
				}
				// Every code point passed the checks; entries that CreatePdfGlyphEntry still
				// rejects are dropped rather than failing the run.
				if (allMapped)
				{
					for (int j = 0; j < codePoints.Length; j++)
					{
						TextRunMapper.GlyphInfoEntry entry = this.CreatePdfGlyphEntry(font, BitFlags.FromCodePoints((IList<int>)codePoints, j, 1), codePoints[j]);
						if (entry != null)
						{
							run.Add(entry);
						}
					}
					return run;
				}
			}
			EldeRaDocument doc = this.Page.OwnerPage.Doc;
			// Returns null when no native font can be found for the PDF font, so the caller gets
			// no run for this fragment.
			GrapeCity.Documents.Text.Font nativeFont = font.FindNativeFont(doc, !forceUseAscentDescent);
			if (nativeFont == null)
			{
				return null;
			}
			GrapeCity.Documents.Text.TextLayout textLayout = this.CreateTextLayout(doc, nativeFont, s, forceUseAscentDescent);
			if (textLayout == null)
			{
				return null;
			}
			int glyphCount = textLayout.GlyphCount;
			if (glyphCount <= 0)
			{
				return null;
			}
			byte[] buf = new byte[4];
			GlyphInfo glyphInfo = textLayout.GlyphLinkedList;
			for (int k = 0; k < glyphCount; k++)
			{
				GrapeCity.Documents.Text.Font glyphFont = textLayout.CodePointFormats[glyphInfo.CodePointIndex].Font;
				TextRunMapper.GlyphInfoEntry entry2 = null;
				// Only glyphs drawn with nativeFont itself try the PDF font's code, for the code
				// point at the same index k. Glyphs from other fonts, or ones the PDF font
				// rejects, are embedded through CreateGlyphEntry.
				if (object.ReferenceEquals(glyphFont, nativeFont))
				{
					string s2 = BitFlags.FromCodePoints((IList<int>)codePoints, k, 1);
					entry2 = this.CreatePdfGlyphEntry(font, s2, codePoints[k]);
				}
				if (entry2 == null)
				{
					entry2 = this.CreateGlyphEntry(doc, textLayout, glyphInfo, buf, forceUseAscentDescent);
				}
				if (entry2 != null)
				{
					run.Add(entry2);
				}
				glyphInfo = glyphInfo.NextGlyph;
			}
			return run;
		}

		/// <summary>
		/// Returns the entry with the largest right edge among those that report a horizontal
		/// extent, or null when none does.
		/// </summary>
		private FragmentEntry FindRightmostEntry(TextFragment bfrag)
		{
			FragmentEntry result = null;
			float maxRight = float.MinValue;
			foreach (FragmentEntry entry in bfrag.Entries)
			{
				float left;
				float right;
				if (entry.TryGetHorizontalExtent(out left, out right) && maxRight < right)
				{
					maxRight = right;
					result = entry;
				}
			}
			return result;
		}

		/// <summary>
		/// Returns the entry with the smallest left edge among those that report a horizontal
		/// extent, or null when none does.
		/// </summary>
		private FragmentEntry FindLeftmostEntry(TextFragment bfrag)
		{
			FragmentEntry result = null;
			float minLeft = float.MaxValue;
			foreach (FragmentEntry entry in bfrag.Entries)
			{
				float left;
				float right;
				if (entry.TryGetHorizontalExtent(out left, out right) && minLeft > left)
				{
					minLeft = left;
					result = entry;
				}
			}
			return result;
		}

		/// <summary>
		/// Chooses the operator entry where text for fragment index will be inserted. The
		/// fragment's own leftmost entry wins. Otherwise it takes the rightmost entry of the
		/// nearest earlier fragment that has one and the leftmost entry of the nearest later one.
		/// followingSamePos is false when the earlier one is chosen, which tells the caller to
		/// insert after that operator rather than at its position.
		/// </summary>
		private void FindAnchorEntry(RunGroup block, int index, out FragmentEntry brfrag, out bool followingSamePos)
		{
			brfrag = this.FindLeftmostEntry(block[index]);
			followingSamePos = true;
			if (brfrag != null)
			{
				return;
			}
			FragmentEntry preceding = null;
			for (int i = index - 1; i >= 0; i--)
			{
				preceding = this.FindRightmostEntry(block[i]);
				if (preceding != null)
				{
					break;
				}
			}
			FragmentEntry following = null;
			for (int j = index + 1; j < block.Count; j++)
			{
				following = this.FindLeftmostEntry(block[j]);
				if (following != null)
				{
					break;
				}
			}
			if (preceding == null)
			{
				brfrag = following;
				return;
			}
			if (following == null)
			{
				brfrag = preceding;
				followingSamePos = false;
				return;
			}
			// Between the two neighbours, the shallower position (shorter index path) wins; on
			// equal depth the following entry is used.
			if (preceding.Position.Length < following.Position.Length)
			{
				brfrag = preceding;
				followingSamePos = false;
				return;
			}
			if (preceding.Position.Length > following.Position.Length)
			{
				brfrag = following;
				return;
			}
			brfrag = following;
		}

		/// <summary>
		/// Splits one show-text operator so that each entry in fragments, sorted by FirstGlyph,
		/// gets an operator of its own. The original is removed and pieces are inserted in its
		/// place: glyphs before the first entry, each entry's range, and any glyphs between entries
		/// or after the last. Example: 10 glyphs with entries (2,3) and (6,2) give pieces 0-1, 2-4,
		/// 5, 6-7 and 8-9. That is five operators for one, so InsertOffset is 4.
		/// </summary>
		private void SplitShowText(OperatorList content, List<FragmentEntry> fragments)
		{
			TextRunMapper.FragmentSplitter splitter = new TextRunMapper.FragmentSplitter();
			splitter.Group = fragments;
			FragmentEntry entry = splitter.Group[0];
			splitter.Source = entry.Operator;
			splitter.Glyphs = splitter.Source.GlyphRun;
			splitter.Anchor = entry.Position;
			splitter.Position = splitter.Anchor.Clone();
			// Position starts as a clone of the original slot and CreateShowText advances it, so
			// each entry receives the slot where its piece was inserted.
			content.GetOperator(splitter.Position, out splitter.Operators, out splitter.Index);
			int startIndex = splitter.Index;
			splitter.Operators.RemoveAt(splitter.Index);
			if (entry.FirstGlyph > 0)
			{
				splitter.CreateShowText(0, entry.FirstGlyph);
			}
			for (int i = 0; i < splitter.Group.Count; i++)
			{
				entry = splitter.Group[i];
				int start = entry.FirstGlyph;
				int length = entry.GlyphCount;
				entry.Position = splitter.Position.Clone();
				ShowTextBase showTextBase = splitter.CreateShowText(start, length);
				entry.Operator = showTextBase;
				// FirstGlyph -1 and GlyphCount 0 mark the entry as covering its whole new
				// operator.
				entry.FirstGlyph = -1;
				entry.GlyphCount = 0;
				int nextStart;
				if (i < splitter.Group.Count - 1)
				{
					nextStart = splitter.Group[i + 1].FirstGlyph;
				}
				else
				{
					nextStart = splitter.Glyphs.Count;
				}
				start += length;
				if (start < nextStart)
				{
					splitter.CreateShowText(start, nextStart - start);
				}
			}
			// This is the net number of operators added. Entries outside the group that lie after
			// the anchor are moved by it.
			splitter.InsertOffset = splitter.Index - startIndex - 1;
			this.ForEachEntry(new Action<TextFragment, FragmentEntry>(splitter.ShiftAfterAnchor), null);
		}

		/// <summary>
		/// Replaces a ShowText1 with a move-to-next-line operator followed by a plain ShowText. It
		/// replaces a ShowText2 with set-word-spacing, set-character-spacing and then ShowText.
		/// Later edits can then remove or reposition the text without losing those side effects.
		/// ShiftPositions excludes the equal position, so the entry itself is advanced separately
		/// to follow its operator.
		/// </summary>
		private void NormalizeShowText(OperatorList content, FragmentEntry dfrag)
		{
			ShowText1 showText = dfrag.Operator as ShowText1;
			if (showText != null)
			{
				OperatorList list;
				int index;
				content.GetOperator(dfrag.Position, out list, out index);
				dfrag.Operator = new ShowText(showText.GlyphRun, showText.TextState, showText.Text);
				list[index] = dfrag.Operator;
				list.Insert(index, MoveToStartNextLine.Instance);
				this.ShiftPositions(dfrag.Position, 1, false);
				dfrag.Position.Inc();
				return;
			}
			ShowText2 showText2 = dfrag.Operator as ShowText2;
			if (showText2 == null)
			{
				return;
			}
			OperatorList list2;
			int index2;
			content.GetOperator(dfrag.Position, out list2, out index2);
			dfrag.Operator = new ShowText(showText2.GlyphRun, showText2.TextState, showText2.Text);
			list2[index2] = dfrag.Operator;
			list2.Insert(index2, new SetCharacterSpacing(showText2.CharSpacing));
			list2.Insert(index2, new SetWordSpacing(showText2.WordSpacing));
			this.ShiftPositions(dfrag.Position, 2, false);
			dfrag.Position.Inc();
		}

		/// <summary>
		/// Makes every recorded operator whole and plain before editing. Partial operators are
		/// split first, and the entries then point at their own pieces.
		/// </summary>
		private void SplitMarkedRuns(OperatorList operators)
		{
			TextRunMapper.ShowTextProcessor processor = new TextRunMapper.ShowTextProcessor();
			processor.Owner = this;
			processor.Operators = operators;
			this.ForEachEntry(new Action<TextFragment, FragmentEntry>(processor.ProcessEntry), null);
		}

		/// <summary>
		/// Measures glyphs first through first+lineLength-1 of the run in the anchor's space. The
		/// advance sum is scaled by displayFontSize * |CTM scale| / xobjectFontSize, then charSpace
		/// is added per glyph and wordSpace per word break. Horizontal text is also multiplied by
		/// hScale / 100. Example: advances 2.0, sizes 12 and 12, scale 1, 4 glyphs at 0.5, one
		/// break at 1, hScale 100 gives 2 + 2 + 1 = 5.
		/// </summary>
		private float MeasureRun(TextRunMapper.GlyphRun alignedLinePack, int first, int lineLength, float displayFontSize, GrapeCity.Documents.Pdf.Text.Font xobjectFont, float xobjectFontSize, DMatrix ctm, float charSpace, float wordSpace, float hScale)
		{
			float advance = 0f;
			int wordBreaks = 0;
			int glyphs = 0;
			for (int i = first; i < first + lineLength; i++)
			{
				TextRunMapper.GlyphInfoEntry entry = alignedLinePack[i];
				advance += entry.Advance;
				if (entry.IsWordBreak)
				{
					wordBreaks++;
				}
				glyphs++;
			}
			float result;
			if (xobjectFont.IsVertical)
			{
				float scale = displayFontSize * Math.Abs(ctm.ScaleY) / xobjectFontSize;
				result = advance * scale + glyphs * charSpace + wordBreaks * wordSpace;
			}
			else
			{
				float scale2 = displayFontSize * Math.Abs(ctm.ScaleX) / xobjectFontSize;
				result = (advance * scale2 + glyphs * charSpace + wordBreaks * wordSpace) * hScale / 100f;
			}
			return result;
		}

		/// <summary>
		/// Cuts off the front of the run up to the last space before the width reaches
		/// overlapStart. The cut glyphs are moved into a new run and the rest stay in
		/// alignedLinePack. Example: "ab cd", each glyph width 1, limit 2.5: the scan stops at 'c'
		/// with width 3, and the result is "ab " with "cd" left behind. Returns null when no space
		/// was seen.
		/// </summary>
		private TextRunMapper.GlyphRun SplitAtWordBreak(TextRunMapper.GlyphRun alignedLinePack, float overlapStart, float displayFontSize, GrapeCity.Documents.Pdf.Text.Font xobjectFont, float xobjectFontSize, DMatrix ctm, float charSpace, float wordSpace, float hScale)
		{
			int count = 0;
			float lineWidth = 0f;
			int lastSpace = -1;
			// Spaces (code point 32) are always consumed, so a space just past the limit still
			// counts as a break point.
			while (count < alignedLinePack.Count && (alignedLinePack[count].CodePoint == 32 || FloatComparer.IsLess(lineWidth, overlapStart)))
			{
				if (alignedLinePack[count].CodePoint == 32)
				{
					lastSpace = count;
				}
				count++;
				lineWidth = this.MeasureRun(alignedLinePack, 0, count, displayFontSize, xobjectFont, xobjectFontSize, ctm, charSpace, wordSpace, hScale);
			}
			if (lastSpace < 0)
			{
				return null;
			}
			TextRunMapper.GlyphRun run = new TextRunMapper.GlyphRun();
			run.FontSize = alignedLinePack.FontSize;
			for (int i = 0; i <= lastSpace; i++)
			{
				run.Add(alignedLinePack[0]);
				alignedLinePack.RemoveAt(0);
			}
			return run;
		}

		/// <summary>
		/// Plans, in locationsMap, where and how the replacement text goes for each selected
		/// fragment not already covered as a continuation. Each such fragment finds an anchor
		/// operator, lays out the text in the requested font or the anchor's PDF font, and records
		/// a GlyphRunState. When both font and size are given, one horizontal and one vertical
		/// layout are built once and shared.
		/// </summary>
		private void LayoutReplacement(OperatorList xc, string text, GrapeCity.Documents.Text.Font xobjectFont, float? xobjectFontSize, Dictionary<TextFragment, TextRunMapper.GlyphRunState> locationsMap)
		{
			TextRunMapper.GlyphRun verticalRun = null;
			TextRunMapper.GlyphRun horizontalRun = null;
			foreach (LineGroup line in this.Lines)
			{
				foreach (RunGroup group in line)
				{
					int index = group.FindIndex((TextFragment x) => x.Selected);
					if (index >= 0)
					{
						while (index < group.Count)
						{
							TextFragment fragment = group[index];
							if (!locationsMap.ContainsKey(fragment))
							{
								FragmentEntry succeedingFragment;
								bool followingSamePos;
								this.FindAnchorEntry(group, index, out succeedingFragment, out followingSamePos);
								if (succeedingFragment != null)
								{
									ContentProcessor.GraphicsContext state = succeedingFragment.Operator.TextState;
									DMatrix matrix;
									// Skips the fragment when the anchor's text rendering matrix
									// cannot be turned into a DMatrix, leaving it without a
									// location.
									if (DMatrix.TryCreate(state.GetTextRenderingMatrix(), out matrix))
									{
										float fontSize = state.bn;
										GrapeCity.Documents.Pdf.Text.Font font = state.bl;
										PdfName fontName = state.FontName;
										float charSpace = state.CharSpacing;
										float wordSpace = state.WordSpacing;
										float hScale = state.HorizontalScaling;
										// The requested size overrides the anchor's size for
										// layout and measurement. Without one, the anchor's own
										// size is used.
										float displayFontSize = xobjectFontSize ?? fontSize;
										TextRunMapper.GlyphRun run = null;
										if (xobjectFont != null && xobjectFontSize != null)
										{
											if (font.IsVertical)
											{
												if (verticalRun == null)
												{
													verticalRun = this.LayoutWithFont(text, xobjectFont, xobjectFontSize.Value, true);
												}
												run = verticalRun;
											}
											else
											{
												if (horizontalRun == null)
												{
													horizontalRun = this.LayoutWithFont(text, xobjectFont, xobjectFontSize.Value, false);
												}
												run = horizontalRun;
											}
										}
										if (run == null)
										{
											if (xobjectFont != null)
											{
												run = this.LayoutWithFont(text, xobjectFont, displayFontSize, font.IsVertical);
											}
											else if (font != null)
											{
												run = this.LayoutWithPdfFont(text, font, displayFontSize, font.IsVertical);
											}
										}
										if (run != null)
										{
											for (;;)
											{
												FragmentEntry nextAnchor = null;
												bool nextFollowingSamePos = true;
												DMatrix nextMatrix = default(DMatrix);
												TextRunMapper.GlyphRun remainder = null;
												float width = this.MeasureRun(run, 0, run.Count, displayFontSize, font, fontSize, matrix, charSpace, wordSpace, hScale);
												// Overflow handling starts only when the fragment
												// has a continuation line and the text is at least
												// as wide as the fragment.
												if (fragment.ContinuationLine != null && FloatComparer.IsGreaterOrEqual(width, fragment.Width))
												{
													this.FindAnchorEntry(fragment.ContinuationLine, fragment.ContinuationIndex, out nextAnchor, out nextFollowingSamePos);
													if (nextAnchor != null)
													{
														if (!DMatrix.TryCreate(nextAnchor.Operator.TextState.GetTextRenderingMatrix(), out nextMatrix))
														{
															nextAnchor = null;
														}
														if (nextAnchor != null)
														{
															remainder = run;
															// run becomes the head that fits and remainder keeps
															// the rest. If no space precedes the limit, run is
															// null, this fragment records null, and the whole
															// text moves on to the continuation line.
															run = this.SplitAtWordBreak(remainder, fragment.Width, displayFontSize, font, fontSize, matrix, charSpace, wordSpace, hScale);
														}
													}
												}
												if (run != null)
												{
													TextRunMapper.GlyphRunState location = new TextRunMapper.GlyphRunState();
													location.Font = font;
													location.FontName = fontName;
													location.FontSize = fontSize;
													// Inserting after a preceding anchor requires the
													// position one past it.
													location.Position = succeedingFragment.Position.Clone();
													if (!followingSamePos)
													{
														location.Position.Inc();
													}
													location.State = succeedingFragment.Operator.TextState;
													location.Width = width;
													location.Glyphs = run;
													float left;
													float right;
													if (succeedingFragment.TryGetHorizontalExtent(out left, out right))
													{
														// Offset is the distance from the anchor's left edge
														// to the fragment's Left, applied later through
														// OffsetTextMatrix.
														location.Offset = fragment.Left - left;
													}
													locationsMap.Add(fragment, location);
												}
												else
												{
													locationsMap.Add(fragment, null);
												}
												if (nextAnchor == null)
												{
													break;
												}
												// Continues on the continuation fragment with the
												// leftover glyphs. Its spacing and matrix come from
												// the new anchor, while the font, sizes and display
												// size stay those of the first anchor.
												fragment = fragment.ContinuationLine[fragment.ContinuationIndex];
												run = remainder;
												succeedingFragment = nextAnchor;
												matrix = nextMatrix;
												followingSamePos = nextFollowingSamePos;
												state = succeedingFragment.Operator.TextState;
												charSpace = state.CharSpacing;
												wordSpace = state.WordSpacing;
												hScale = state.HorizontalScaling;
											}
											// Any continuation fragments left are mapped to null,
											// so the outer loop skips them and ApplyWidthDeltas
											// treats their new width as 0.
											while (fragment.ContinuationLine != null)
											{
												TextFragment continuation = fragment.ContinuationLine[fragment.ContinuationIndex];
												locationsMap.Add(continuation, null);
												fragment = continuation;
											}
										}
									}
								}
							}
							// Steps by two, visiting every other fragment from the first selected
							// one, the pattern Build produces when a gap separates each selection.
							index += 2;
						}
					}
				}
			}
		}

		/// <summary>
		/// Works out how much each selected fragment grows or shrinks: its new width, or 0 without
		/// a location, minus its old Width. That delta is added to Shift of the fragments at odd
		/// distances after it and to Offset of the planned locations of the later selected
		/// fragments. Example: 40 replaced by 25 gives -15, so the following gaps move 15 left.
		/// Deltas from several selections add up.
		/// </summary>
		private void ApplyWidthDeltas(Dictionary<TextFragment, TextRunMapper.GlyphRunState> locationsMap)
		{
			foreach (LineGroup line in this.Lines)
			{
				foreach (RunGroup group in line)
				{
					int index = group.FindIndex((TextFragment x) => x.Selected);
					if (index >= 0)
					{
						while (index < group.Count)
						{
							TextFragment fragment = group[index];
							float width = 0f;
							TextRunMapper.GlyphRunState location;
							if (locationsMap.TryGetValue(fragment, out location) && location != null)
							{
								width = location.Width;
							}
							float delta = width - fragment.Width;
							for (int i = index + 1; i < group.Count; i += 2)
							{
								group[i].Shift += delta;
							}
							if (locationsMap.Count > 0)
							{
								for (int j = index + 2; j < group.Count; j += 2)
								{
									TextFragment following = group[j];
									TextRunMapper.GlyphRunState followingLocation;
									if (locationsMap.TryGetValue(following, out followingLocation) && followingLocation != null)
									{
										followingLocation.Offset += delta;
									}
								}
							}
							index += 2;
						}
					}
				}
			}
		}

		/// <summary>
		/// Moves the text matrix by deltaX along the writing direction. The move is converted from
		/// the product of TextMatrix and pos.an back to text-matrix units by multiplying by the
		/// text matrix scale and dividing by the product's scale. Vertical fonts and a rotation of
		/// π/2 change M32; all others change M31. Example: deltaX -15, text scale 1, product scale
		/// 2 gives M31 += -7.5. The matrix is returned unchanged when either DMatrix cannot be
		/// created.
		/// </summary>
		private Matrix3x2 OffsetTextMatrix(ContentProcessor.GraphicsContext pos, float deltaX)
		{
			Matrix3x2 matrix = pos.TextMatrix;
			DMatrix textMatrix;
			if (!DMatrix.TryCreate(matrix, out textMatrix))
			{
				return matrix;
			}
			DMatrix fullMatrix;
			if (!DMatrix.TryCreate(Matrix3x2.Multiply(matrix, pos.an), out fullMatrix))
			{
				return matrix;
			}
			if ((pos.bl != null && pos.bl.IsVertical) || FloatComparer.AreEqual(textMatrix.Rotation, 1.5707963267948966))
			{
				matrix.M32 += deltaX * textMatrix.ScaleY / fullMatrix.ScaleY;
			}
			else
			{
				matrix.M31 += deltaX * textMatrix.ScaleX / fullMatrix.ScaleX;
			}
			return matrix;
		}

		/// <summary>
		/// Sets the text matrix that applies at insertAt. It walks backwards, deleting each Td
		/// (moving insertAt back) and stepping over Tf. If the first other operator is a Tm, that
		/// Tm's matrix is overwritten; otherwise a new Tm is inserted at insertAt. Returns the net
		/// change in operator count. Example: [Tm, Td, Tf, Tj] with insertAt 3 drops the Td, reuses
		/// the Tm and returns -1.
		/// </summary>
		private int SetTextMatrixBefore(OperatorList xc, ref int insertAt, Matrix3x2 newMatrix)
		{
			int i = insertAt - 1;
			int opCount = 0;
			while (i >= 0)
			{
				string name = xc[i].Name;
				if (TextRunMapper.MoveOperatorNames.Contains(name))
				{
					xc.RemoveAt(i);
					opCount--;
					i--;
					insertAt--;
				}
				else
				{
					if (!TextRunMapper.FontOperatorNames.Contains(name))
					{
						break;
					}
					i--;
				}
			}
			if (i >= 0)
			{
				SetTextMatrix setTextMatrix = xc[i] as SetTextMatrix;
				if (setTextMatrix != null)
				{
					setTextMatrix.Matrix = newMatrix;
					return opCount;
				}
			}
			SetTextMatrix setTextMatrix2 = new SetTextMatrix(newMatrix);
			xc.Insert(insertAt, setTextMatrix2);
			opCount++;
			insertAt++;
			return opCount;
		}

		/// <summary>
		/// Keeps later text on the same line placed as before. It scans forward from pos in the
		/// same list. If a show-text operator comes before any BT, ET or Tm, it inserts a Tm with
		/// the given matrix just after pos. Positions are shifted first so the insert is reflected
		/// in entries and pending blocks. Nothing happens when pos no longer resolves.
		/// </summary>
		private void RestoreTextMatrix(OperatorList xc, PdfOperatorPosition pos, Matrix3x2 matrix, List<TextRunMapper.PendingPosition> blocks)
		{
			OperatorList operatorList;
			int index;
			if (!xc.GetOperator(pos, out operatorList, out index))
			{
				return;
			}
			int i = index + 1;
			bool noTextFollows = true;
			while (i < operatorList.Count)
			{
				OperatorBase operatorBase = operatorList[i];
				if (TextRunMapper.TextMatrixOperatorNames.Contains(operatorBase.Name))
				{
					break;
				}
				if (operatorBase is ShowTextBase)
				{
					noTextFollows = false;
					break;
				}
				i++;
			}
			if (!noTextFollows)
			{
				SetTextMatrix setTextMatrix = new SetTextMatrix(matrix);
				this.ShiftPositions(pos, 1, false);
				if (blocks != null)
				{
					this.ShiftPendingPositions(blocks, pos, 1, false);
				}
				operatorList.Insert(index + 1, setTextMatrix);
			}
		}

		/// <summary>
		/// Rewrites the content in four passes. First it removes every selected operator, then it
		/// inserts the planned Tm, Tf and Tj operators at each location. Next it gives every
		/// unselected operator an explicit Tm offset by its Shift. Last it restores the line matrix
		/// after unselected and newly inserted text where more text follows.
		/// </summary>
		private void RewriteContent(OperatorList xc, Dictionary<TextFragment, TextRunMapper.GlyphRunState> locationsMap, PageResources fontManager)
		{
			ByteList byteList = new ByteList();
			foreach (LineGroup line in this.Lines)
			{
				foreach (RunGroup group in line)
				{
					int index = group.FindIndex((TextFragment x) => x.Selected);
					if (index >= 0)
					{
						while (index < group.Count)
						{
							foreach (FragmentEntry runFragment in group[index].Entries)
							{
								OperatorList content;
								int opIndex;
								if (xc.GetOperator(runFragment.Position, out content, out opIndex))
								{
									// Positions are shifted before the removal. The removed entry
									// keeps its own position because equal positions are excluded.
									this.ShiftPositions(runFragment.Position, -1, false);
									if (locationsMap.Count > 0)
									{
										this.ShiftLocations(locationsMap, runFragment.Position, -1, false);
									}
									content.RemoveAt(opIndex);
								}
							}
							index += 2;
						}
					}
				}
			}
			List<TextRunMapper.PendingPosition> blocks = null;
			if (locationsMap.Count > 0)
			{
				blocks = new List<TextRunMapper.PendingPosition>();
				foreach (KeyValuePair<TextFragment, TextRunMapper.GlyphRunState> keyValuePair in locationsMap)
				{
					TextRunMapper.GlyphRunState value = keyValuePair.Value;
					OperatorList list;
					int insertAt;
					PageResources resources;
					if (value != null && xc.FindOperatorWithResources(value.Position, fontManager, out list, out insertAt, out resources))
					{
						Matrix3x2 textMatrix;
						// A zero offset keeps the anchor's original text matrix instead of
						// recomputing it.
						if (FloatComparer.AreEqual(value.Offset, 0f))
						{
							textMatrix = value.State.TextMatrix;
						}
						else
						{
							textMatrix = this.OffsetTextMatrix(value.State, value.Offset);
						}
						int opCount = this.SetTextMatrixBefore(list, ref insertAt, textMatrix);
						PdfName pdfName = value.State.FontName;
						float currentSize = value.State.bn;
						ShowTextBase showTextBase = null;
						int showTextIndex = 0;
						int i = 0;
						while (i < value.Glyphs.Count)
						{
							// Consecutive glyphs that share a font are written as one Tj. A Tf is
							// emitted only when the resource name or the run's FontSize differs
							// from the current one.
							GrapeCity.Documents.Pdf.Text.Font font = value.Glyphs[i].Font;
							PdfName fontName = resources.GetFontName(font, "F");
							float fontSize = value.Glyphs.FontSize;
							if (fontName != pdfName || fontSize != currentSize)
							{
								pdfName = fontName;
								currentSize = fontSize;
								SetTextFontAndSize setTextFontAndSize = new SetTextFontAndSize(font, fontName, fontSize);
								list.Insert(insertAt, setTextFontAndSize);
								insertAt++;
								opCount++;
							}
							byteList.Clear();
							while (i < value.Glyphs.Count && object.ReferenceEquals(value.Glyphs[i].Font, font))
							{
								uint code = value.Glyphs[i].Code;
								int byteCount = value.Glyphs[i].ByteCount;
								// Writes the code's ByteCount bytes high byte first. Example: Code
								// 0x012A with ByteCount 2 writes 0x01 then 0x2A.
								int shift = byteCount * 8 - 8;
								for (int j = 0; j < byteCount; j++)
								{
									byteList.Add((byte)(code >> shift & 255u));
									shift -= 8;
								}
								i++;
							}
							if (byteList.Count > 0)
							{
								PdfString pdfString = new PdfString(byteList.ToArray());
								ShowText showText = new ShowText(null, null, pdfString);
								list.Insert(insertAt, showText);
								showTextBase = showText;
								showTextIndex = insertAt++;
								opCount++;
							}
						}
						// Restores the anchor's original font and size after the inserted text
						// when they differ, so the operators that follow render as before.
						if (!PdfName.IsNullOrEmpty(value.FontName))
						{
							if (pdfName != value.FontName || currentSize != value.FontSize)
							{
								SetTextFontAndSize setTextFontAndSize2 = new SetTextFontAndSize(value.Font, value.FontName, value.FontSize);
								list.Insert(insertAt, setTextFontAndSize2);
								insertAt++;
								opCount++;
							}
						}
						if (showTextBase != null)
						{
							// The pending position is the location's position with its last index
							// replaced by the index of the last inserted Tj, so its line matrix
							// can be restored after it.
							PdfOperatorPosition pdfOperatorPosition = value.Position.Clone();
							pdfOperatorPosition.Index[pdfOperatorPosition.Index.Length - 1] = showTextIndex;
							blocks.Add(new TextRunMapper.PendingPosition
							{
								State = value.State,
								Position = pdfOperatorPosition
							});
						}
						if (opCount != 0)
						{
							// Equal positions are included for entries because the anchor operator
							// now sits after the inserted operators. Locations are not moved on
							// equality.
							this.ShiftPositions(value.Position, opCount, true);
							this.ShiftLocations(locationsMap, value.Position, opCount, false);
						}
					}
				}
			}
			foreach (LineGroup line2 in this.Lines)
			{
				foreach (RunGroup group2 in line2)
				{
					// Second placement pass over the unselected fragments, giving each operator an
					// explicit matrix shifted by that fragment's accumulated Shift.
					int index2 = group2.FindIndex((TextFragment x) => !x.Selected);
					if (index2 >= 0)
					{
						while (index2 < group2.Count)
						{
							TextFragment fragment = group2[index2];
							float delta = fragment.Shift;
							bool shifted = !FloatComparer.AreEqual(delta, 0f);
							foreach (FragmentEntry entry in fragment.Entries)
							{
								OperatorList content2;
								int opIndex2;
								if (xc.GetOperator(entry.Position, out content2, out opIndex2))
								{
									Matrix3x2 newMatrix;
									if (shifted)
									{
										newMatrix = this.OffsetTextMatrix(entry.Operator.TextState, delta);
									}
									else
									{
										newMatrix = entry.Operator.TextState.TextMatrix;
									}
									int added = this.SetTextMatrixBefore(content2, ref opIndex2, newMatrix);
									if (added != 0)
									{
										this.ShiftPositions(entry.Position, added, true);
										if (blocks != null)
										{
											this.ShiftPendingPositions(blocks, entry.Position, added, true);
										}
									}
								}
							}
							index2 += 2;
						}
					}
				}
			}
			// Once every edit has been made, restores the line matrix after each unselected
			// operator and each inserted block.
			foreach (LineGroup line3 in this.Lines)
			{
				foreach (RunGroup group3 in line3)
				{
					int index3 = group3.FindIndex((TextFragment x) => !x.Selected);
					if (index3 >= 0)
					{
						while (index3 < group3.Count)
						{
							foreach (FragmentEntry entry2 in group3[index3].Entries)
							{
								this.RestoreTextMatrix(xc, entry2.Position, entry2.Operator.TextState.TextLineMatrix, blocks);
							}
							index3 += 2;
						}
					}
				}
			}
			if (blocks != null)
			{
				foreach (TextRunMapper.PendingPosition pending in blocks)
				{
					this.RestoreTextMatrix(xc, pending.Position, pending.State.TextLineMatrix, blocks);
				}
			}
		}

		/// <summary>
		/// Removes selected glyphs from drawing while keeping the text after them in place. A whole
		/// operator followed by more text on the line becomes a TJ holding just its negative width.
		/// A whole operator at the end of the line is dropped, keeping any line move and spacing it
		/// carried. A partial operator is rebuilt as a TJ that keeps unselected glyph strings and
		/// replaces each selected range with a negative width. Each partial operator is handled
		/// once, through processed.
		/// </summary>
		public void ApplyKerning()
		{
			OperatorList content = this.Page.Operators;
			HashSet<ShowTextBase> processed = new HashSet<ShowTextBase>();
			foreach (LineGroup line in this.Lines)
			{
				foreach (RunGroup group in line)
				{
					foreach (TextFragment fragment in group)
					{
						if (fragment.Selected)
						{
							using (IEnumerator<FragmentEntry> enumerator = fragment.Entries.GetEnumerator())
							{
								while (enumerator.MoveNext())
								{
									TextRunMapper.StringOperandCollector strings = new TextRunMapper.StringOperandCollector();
									strings.Entry = enumerator.Current;
									TextRunMapper.RangeCollector ranges = new TextRunMapper.RangeCollector();
									ranges.Collector = strings;
									OperatorList operatorList;
									int index;
									if (content.GetOperator(ranges.Collector.Entry.Position, out operatorList, out index))
									{
										int added = 0;
										bool partial = ranges.Collector.Entry.IsPartial();
										ranges.Ranges = null;
										if (partial)
										{
											if (!processed.Add(ranges.Collector.Entry.Operator))
											{
												continue;
											}
											ranges.Ranges = new List<OffsetRange>();
											// Gathers the glyph ranges of every selected partial
											// entry that shares this operator.
											this.ForEachEntry(new Action<TextFragment, FragmentEntry>(ranges.CollectRanges), (TextFragment x) => x.Selected);
											// After sorting by start, overlapping or touching
											// ranges are merged. Example: (0,3), (2,4) and (8,1)
											// become (0,6) and (8,1).
											ranges.Ranges.Sort((OffsetRange a, OffsetRange b) => a.Start - b.Start);
											int k = 0;
											while (k < ranges.Ranges.Count - 1)
											{
												OffsetRange current = ranges.Ranges[k];
												OffsetRange following = ranges.Ranges[k + 1];
												if (current.Start + current.Length >= following.Start)
												{
													current.Length = Math.Max(current.Start + current.Length, following.Start + following.Length) - current.Start;
													ranges.Ranges[k] = current;
													ranges.Ranges.RemoveAt(k + 1);
												}
												else
												{
													k++;
												}
											}
											// A merged range that covers every glyph is handled as
											// a whole-operator removal.
											if (ranges.Ranges.Count == 1)
											{
												OffsetRange single = ranges.Ranges[0];
												if (single.Start == 0 && single.Length == ranges.Collector.Entry.Operator.GlyphRun.Count)
												{
													partial = false;
												}
											}
										}
										if (!partial)
										{
											bool lastInLine = true;
											// Scans forward until a line-changing or quote
											// operator; another show-text operator first means
											// more text follows on this line.
											for (int i = index + 1; i < operatorList.Count; i++)
											{
												OperatorBase operatorBase = operatorList[i];
												if (TextRunMapper.LineBreakOperatorNames.Contains(operatorBase.Name) || TextRunMapper.QuoteOperatorNames.Contains(operatorBase.Name))
												{
													break;
												}
												if (operatorBase is ShowTextBase)
												{
													lastInLine = false;
													break;
												}
											}
											if (!lastInLine)
											{
												float totalWidth = ranges.Collector.Entry.Operator.GlyphRun.Sum((GrapeCity.Documents.Pdf.Text.Font.PositionedGlyph x) => x.Advance + x.Offset);
												PdfArray pdfArray = new PdfArray();
												// In a PDF TJ array a negative number advances the
												// position by its value in thousandths, so
												// -width*1000 leaves a gap the size of the removed
												// glyphs. Example: width 0.3 gives -300.
												pdfArray.Add(new PdfNumber((double)(-totalWidth * 1000f)));
												ShowTextGlyphPositioning showTextGlyphPositioning = new ShowTextGlyphPositioning(null, null, pdfArray);
												operatorList[index] = showTextGlyphPositioning;
											}
											else if (ranges.Collector.Entry.Operator is ShowText || ranges.Collector.Entry.Operator is ShowTextGlyphPositioning)
											{
												operatorList.RemoveAt(index);
												added = -1;
											}
											else if (ranges.Collector.Entry.Operator is ShowText1)
											{
												// A ShowText1 without its text still has to move to
												// the next line, so only the line move is kept.
												operatorList[index] = MoveToStartNextLine.Instance;
											}
											else
											{
												ShowText2 showText = ranges.Collector.Entry.Operator as ShowText2;
												if (showText != null)
												{
													operatorList[index] = MoveToStartNextLine.Instance;
													operatorList.Insert(index, new SetCharacterSpacing(showText.CharSpacing));
													operatorList.Insert(index, new SetWordSpacing(showText.WordSpacing));
													added = 2;
												}
											}
										}
										else
										{
											// Example: 10 glyphs with selected range (2,3) produce
											// the strings for glyphs 0-1, one negative number for
											// glyphs 2-4, then the strings for glyphs 5-9.
											TextRunMapper.OperandItems items;
											items.Items = new PdfArray();
											ShowTextGlyphPositioning showTextGlyphPositioning2 = new ShowTextGlyphPositioning(null, null, items.Items);
											if (ranges.Ranges[0].Start > 0)
											{
												ranges.Collector.CollectStrings(0, ranges.Ranges[0].Start, ref items);
											}
											for (int i = 0; i < ranges.Ranges.Count; i++)
											{
												OffsetRange range = ranges.Ranges[i];
												if (range.Length > 0)
												{
													float rangeWidth = 0f;
													for (int j = 0; j < range.Length; j++)
													{
														GrapeCity.Documents.Pdf.Text.Font.PositionedGlyph glyph = ranges.Collector.Entry.Operator.GlyphRun[j + range.Start];
														rangeWidth += glyph.Advance + glyph.Offset;
													}
													items.Items.Add(new PdfNumber((double)(-rangeWidth * 1000f)));
												}
												int rangeEnd = range.Start + range.Length;
												int keptLength;
												if (i < ranges.Ranges.Count - 1)
												{
													keptLength = ranges.Ranges[i + 1].Start - rangeEnd;
												}
												else
												{
													keptLength = ranges.Collector.Entry.Operator.GlyphRun.Count - rangeEnd;
												}
												if (keptLength > 0)
												{
													ranges.Collector.CollectStrings(rangeEnd, keptLength, ref items);
												}
											}
											if (ranges.Collector.Entry.Operator is ShowText || ranges.Collector.Entry.Operator is ShowTextGlyphPositioning)
											{
												operatorList[index] = showTextGlyphPositioning2;
											}
											else if (ranges.Collector.Entry.Operator is ShowText1)
											{
												// A ShowText1 keeps its line move, and a ShowText2
												// also keeps its word and character spacing. Both
												// are placed before the new TJ, and added counts
												// them for the position shift.
												operatorList[index] = showTextGlyphPositioning2;
												operatorList.Insert(index, MoveToStartNextLine.Instance);
												added = 1;
											}
											else
											{
												ShowText2 showText2 = ranges.Collector.Entry.Operator as ShowText2;
												if (showText2 != null)
												{
													operatorList[index] = showTextGlyphPositioning2;
													operatorList.Insert(index, MoveToStartNextLine.Instance);
													operatorList.Insert(index, new SetCharacterSpacing(showText2.CharSpacing));
													operatorList.Insert(index, new SetWordSpacing(showText2.WordSpacing));
													added = 3;
												}
											}
										}
										// Equal positions are excluded, so the edited entry itself
										// keeps its position while later entries move.
										if (added != 0)
										{
											this.ShiftPositions(ranges.Collector.Entry.Position, added, false);
										}
									}
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Runs in a fixed order: split and normalize, plan layouts, apply width deltas, then
		/// rewrite. With null or empty text no layouts are planned, so the selected text is removed
		/// and the following text moves left by the full widths.
		/// </summary>
		public void ReplaceText(string text, GrapeCity.Documents.Text.Font font, float? fontSize)
		{
			OperatorList content = this.Page.Operators;
			PageResources resources = this.Page.OwnerPage.InternalResources;
			this.SplitMarkedRuns(content);
			Dictionary<TextFragment, TextRunMapper.GlyphRunState> locationsMap = new Dictionary<TextFragment, TextRunMapper.GlyphRunState>();
			if (!string.IsNullOrEmpty(text))
			{
				this.LayoutReplacement(content, text, font, fontSize, locationsMap);
			}
			this.ApplyWidthDeltas(locationsMap);
			this.RewriteContent(content, locationsMap, resources);
		}

		/// <summary>
		/// Returns one cached state object per alpha pair, with a and b set from StrokeAlpha and
		/// FillAlpha. Restores for the same alphas therefore share one graphics state resource
		/// name.
		/// </summary>
		private ColorValue GetGraphicsState(TextRunMapper.GraphicsStateKey fs, Dictionary<TextRunMapper.GraphicsStateKey, ColorValue> stateCache)
		{
			ColorValue state;
			if (!stateCache.TryGetValue(fs, out state))
			{
				state = new ColorValue();
				state.a = fs.StrokeAlpha;
				state.b = fs.FillAlpha;
				stateCache.Add(fs, state);
			}
			return state;
		}

		/// <summary>
		/// Inserts the operators that set color at pos and adds their count to opCount. CMYK, gray
		/// and RGB paints need one operator. Shading and other paints need a color-space operator
		/// followed by a color operator, inserted in reverse order at the same index.
		/// </summary>
		private void InsertSetColor(OperatorList operators, int pos, ref int opCount, ColorSpace2.PatternPaint color, bool stroking, PageResources fontManager)
		{
			CmykColorSpace2.CmykPaint cmyk = color as CmykColorSpace2.CmykPaint;
			if (cmyk != null)
			{
				if (stroking)
				{
					operators.Insert(pos, new SetColorCMYKStroking(cmyk));
				}
				else
				{
					operators.Insert(pos, new SetColorCMYKNonStroking(cmyk));
				}
				opCount++;
				return;
			}
			DecodeDefaults.GrayPaint gray = color as DecodeDefaults.GrayPaint;
			if (gray != null)
			{
				if (stroking)
				{
					operators.Insert(pos, new SetColorGrayStroking(gray));
				}
				else
				{
					operators.Insert(pos, new SetColorGrayNonStroking(gray));
				}
				opCount++;
				return;
			}
			RgbColorSpace2.RgbPaint rgb = color as RgbColorSpace2.RgbPaint;
			if (rgb != null)
			{
				if (stroking)
				{
					operators.Insert(pos, new SetColorRGBStroking(rgb));
				}
				else
				{
					operators.Insert(pos, new SetColorRGBNonStroking(rgb));
				}
				opCount++;
				return;
			}
			PatternColorSpace.ShadingPaint shading = color as PatternColorSpace.ShadingPaint;
			if (shading != null)
			{
				if (stroking)
				{
					operators.Insert(pos, new SetColor2Stroking(shading));
					operators.Insert(pos, new SetColorSpaceStroking(PdfName.Std.Pattern, ColorSpace2.PatternSpace));
				}
				else
				{
					operators.Insert(pos, new SetColor2NonStroking(shading));
					operators.Insert(pos, new SetColorSpaceNonStroking(PdfName.Std.Pattern, ColorSpace2.PatternSpace));
				}
				opCount += 2;
				return;
			}
			PdfName pdfName = fontManager.GetColorSpaceName(color.Space);
			if (stroking)
			{
				operators.Insert(pos, new SetColor2Stroking(color));
				operators.Insert(pos, new SetColorSpaceStroking(pdfName, color.Space));
			}
			else
			{
				operators.Insert(pos, new SetColor2NonStroking(color));
				operators.Insert(pos, new SetColorSpaceNonStroking(pdfName, color.Space));
			}
			opCount += 2;
		}

		/// <summary>
		/// Returns false when no color is requested and true when the current paint cannot be
		/// converted to a Color. Otherwise it compares only the RGB bits. Example: ARGB 0x80FF0000
		/// and 0xFFFF0000 compare equal.
		/// </summary>
		private bool ColorDiffers(Color? renderingColor, ColorSpace2.PatternPaint current)
		{
			if (renderingColor == null)
			{
				return false;
			}
			Color color;
			if (!current.TryGetColor(255, out color))
			{
				return true;
			}
			return (renderingColor.Value.ToArgb() & 16777215) != (color.ToArgb() & 16777215);
		}

		/// <summary>
		/// Restyles selected text only. Before each selected operator it inserts operators for each
		/// requested attribute that differs from that operator's current state, and after the
		/// operator it inserts operators restoring the old values. Alpha comes from an explicit
		/// value or, failing that, from a pen or fill color with A below 255. Example: A 128 gives
		/// 128/255. An ExtGState is built only when some alpha is involved.
		/// </summary>
		public void ApplyRenderingAttrs(TextRenderingAttrs attrs)
		{
			OperatorList content = this.Page.Operators;
			PageResources pageResources = this.Page.OwnerPage.InternalResources;
			this.SplitMarkedRuns(content);
			ColorValue graphicsState = null;
			float? strokeAlpha = null;
			float? fillAlpha = null;
			if (attrs.StrokeAlpha != null || attrs.FillAlpha != null || (attrs.StrokePen != null && attrs.StrokePen.Color.A < byte.MaxValue) || (attrs.FillColor != null && attrs.FillColor.Value.A < byte.MaxValue))
			{
				graphicsState = new ColorValue();
				if (attrs.StrokeAlpha != null)
				{
					strokeAlpha = new float?(attrs.StrokeAlpha.Value);
				}
				else if (attrs.StrokePen != null)
				{
					if (attrs.StrokePen.Color.A < byte.MaxValue)
					{
						strokeAlpha = new float?((float)attrs.StrokePen.Color.A / 255f);
					}
				}
				if (attrs.FillAlpha != null)
				{
					fillAlpha = new float?(attrs.FillAlpha.Value);
				}
				else if (attrs.FillColor != null)
				{
					if (attrs.FillColor.Value.A < byte.MaxValue)
					{
						fillAlpha = new float?((float)attrs.FillColor.Value.A / 255f);
					}
				}
				graphicsState.a = strokeAlpha;
				graphicsState.b = fillAlpha;
			}
			RgbColorSpace2.RgbPaint strokeColor = null;
			float[] dashPattern = null;
			float phase = 0f;
			GrapeCity.Documents.Pdf.LineCapStyle lineCap = GrapeCity.Documents.Pdf.LineCapStyle.Butt;
			GrapeCity.Documents.Pdf.LineJoinStyle lineJoin = GrapeCity.Documents.Pdf.LineJoinStyle.Miter;
			float miterLimit = 10f;
			float width = 1f;
			if (attrs.StrokePen != null)
			{
				strokeColor = new RgbColorSpace2.RgbPaint(attrs.StrokePen.Color);
				// The dash pattern and its phase are scaled by the pen width. Example: pattern
				// [3,1] with width 2 becomes [6,2].
				float[] array = GrapeCity.Documents.Pdf.EldeRaGraphics.DashPatterns[attrs.StrokePen.DashStyle];
				if (array != null)
				{
					dashPattern = (float[])array.Clone();
					for (int i = 0; i < dashPattern.Length; i++)
					{
						dashPattern[i] *= attrs.StrokePen.Width;
					}
				}
				phase = attrs.StrokePen.DashOffset * attrs.StrokePen.Width;
				lineCap = GrapeCity.Documents.Pdf.EldeRaGraphics.LineCaps[attrs.StrokePen.LineCap];
				lineJoin = GrapeCity.Documents.Pdf.EldeRaGraphics.LineJoins[attrs.StrokePen.LineJoin];
				miterLimit = attrs.StrokePen.MiterLimit;
				width = attrs.StrokePen.Width;
			}
			RgbColorSpace2.RgbPaint fill = null;
			if (attrs.FillColor != null)
			{
				fill = new RgbColorSpace2.RgbPaint(attrs.FillColor.Value);
			}
			Dictionary<TextRunMapper.GraphicsStateKey, ColorValue> stateCache = new Dictionary<TextRunMapper.GraphicsStateKey, ColorValue>();
			foreach (LineGroup line in this.Lines)
			{
				foreach (RunGroup group in line)
				{
					foreach (TextFragment fragment in group)
					{
						if (fragment.Selected)
						{
							foreach (FragmentEntry entry in fragment.Entries)
							{
								OperatorList operatorList;
								int insertAt;
								PageResources resources;
								if (content.FindOperatorWithResources(entry.Position, pageResources, out operatorList, out insertAt, out resources))
								{
									ContentProcessor.GraphicsContext state = entry.Operator.TextState;
									int opCount = 0;
									bool alphaChanged = (strokeAlpha != null && strokeAlpha.Value != state.av) || (fillAlpha != null && fillAlpha.Value != state.aw);
									if (alphaChanged)
									{
										PdfName pdfName = resources.GetExtGStateName(graphicsState);
										operatorList.Insert(insertAt, new SetGraphicsState(pdfName, graphicsState));
										opCount++;
									}
									bool modeChanged = attrs.RenderingMode != null && attrs.RenderingMode.Value != state.bs;
									if (modeChanged)
									{
										operatorList.Insert(insertAt, new SetTextRenderingMode((int)attrs.RenderingMode.Value));
										opCount++;
									}
									bool fillChanged = this.ColorDiffers(attrs.FillColor, state.ay);
									if (fillChanged)
									{
										operatorList.Insert(insertAt, new SetColorRGBNonStroking(fill));
										opCount++;
									}
									bool strokeChanged = false;
									bool dashChanged = false;
									bool widthChanged = false;
									bool capChanged = false;
									bool joinChanged = false;
									bool miterChanged = false;
									if (attrs.StrokePen != null)
									{
										strokeChanged = this.ColorDiffers(new Color?(attrs.StrokePen.Color), state.ax);
										if (strokeChanged)
										{
											operatorList.Insert(insertAt, new SetColorRGBStroking(strokeColor));
											opCount++;
										}
										dashChanged = (!FloatComparer.AreEqual(dashPattern, state.@as) || !FloatComparer.AreEqual(phase, state.at));
										if (dashChanged)
										{
											operatorList.Insert(insertAt, new SetLineDashPattern(phase, dashPattern));
											opCount++;
										}
										widthChanged = !FloatComparer.AreEqual(width, state.ao);
										if (widthChanged)
										{
											operatorList.Insert(insertAt, new SetLineWidth(width));
											opCount++;
										}
										capChanged = (lineCap != state.ap);
										if (capChanged)
										{
											operatorList.Insert(insertAt, new SetLineCapStyle(lineCap));
											opCount++;
										}
										joinChanged = (lineJoin != state.aq);
										if (joinChanged)
										{
											operatorList.Insert(insertAt, new SetLineJoinStyle(lineJoin));
											opCount++;
										}
										miterChanged = !FloatComparer.AreEqual(miterLimit, state.ar);
										if (miterChanged)
										{
											operatorList.Insert(insertAt, new SetMiterLimit(miterLimit));
											opCount++;
										}
									}
									int insertedBefore = opCount;
									// The original operator now sits opCount slots later, so the
									// restoring operators go right after it. Because they are all
									// inserted at one index, they end up in reverse order.
									int restoreAt = insertAt + opCount + 1;
									if (alphaChanged)
									{
										TextRunMapper.GraphicsStateKey fs;
										fs.StrokeAlpha = new float?(state.av);
										fs.FillAlpha = new float?(state.aw);
										ColorValue restoreState = this.GetGraphicsState(fs, stateCache);
										PdfName pdfName2 = resources.GetExtGStateName(restoreState);
										operatorList.Insert(restoreAt, new SetGraphicsState(pdfName2, restoreState));
										opCount++;
									}
									if (strokeChanged)
									{
										this.InsertSetColor(operatorList, restoreAt, ref opCount, state.ax, true, resources);
									}
									if (fillChanged)
									{
										this.InsertSetColor(operatorList, restoreAt, ref opCount, state.ay, false, resources);
									}
									if (modeChanged)
									{
										operatorList.Insert(restoreAt, new SetTextRenderingMode((int)state.bs));
										opCount++;
									}
									if (dashChanged)
									{
										operatorList.Insert(restoreAt, new SetLineDashPattern(state.at, state.@as));
										opCount++;
									}
									if (widthChanged)
									{
										operatorList.Insert(restoreAt, new SetLineWidth(state.ao));
										opCount++;
									}
									if (capChanged)
									{
										operatorList.Insert(restoreAt, new SetLineCapStyle(state.ap));
										opCount++;
									}
									if (joinChanged)
									{
										operatorList.Insert(restoreAt, new SetLineJoinStyle(state.aq));
										opCount++;
									}
									if (miterChanged)
									{
										operatorList.Insert(restoreAt, new SetMiterLimit(state.ar));
										opCount++;
									}
									// Other entries move by the total count inserted, and this
									// entry moves only past the operators placed before it.
									this.ShiftPositions(entry.Position, opCount, false);
									entry.Position.Inc(insertedBefore);
								}
							}
						}
					}
				}
			}
		}

		public readonly PageTextMap Page;

		/// <summary>
		/// One LineGroup per distinct line angle, each holding a RunGroup per text line with
		/// alternating gap and selected fragments.
		/// </summary>
		public readonly List<LineGroup> Lines = new List<LineGroup>();

		/// <summary>
		/// Quote operators advance to a new line themselves, so a kerning scan stops at them.
		/// </summary>
		public static readonly HashSet<string> QuoteOperatorNames = new HashSet<string>
		{
			"'",
			"\""
		};

		/// <summary>
		/// Any of these ends the current run of text on a line, which stops the scan for more
		/// show-text operators during kerning.
		/// </summary>
		public static readonly HashSet<string> LineBreakOperatorNames = new HashSet<string>
		{
			"'",
			"\"",
			"BT",
			"ET",
			"Td",
			"TD",
			"Tm",
			"T*"
		};

		/// <summary>
		/// These reset or set the text matrix, so RestoreTextMatrix needs no extra Tm once one
		/// appears.
		/// </summary>
		public static readonly HashSet<string> TextMatrixOperatorNames = new HashSet<string>
		{
			"BT",
			"ET",
			"Tm"
		};

		/// <summary>
		/// Skipped over, without being changed, when SetTextMatrixBefore walks back to find the
		/// governing Tm.
		/// </summary>
		public static readonly HashSet<string> FontOperatorNames = new HashSet<string>
		{
			"Tf"
		};

		/// <summary>
		/// Removed by SetTextMatrixBefore so that a relative move cannot offset the absolute matrix
		/// it sets.
		/// </summary>
		public static readonly HashSet<string> MoveOperatorNames = new HashSet<string>
		{
			"Td"
		};

		/// <summary>
		/// Cache key for restore graphics states. Two keys are equal when each alpha is null in
		/// both or equal in both.
		/// </summary>
		private struct GraphicsStateKey : IEquatable<TextRunMapper.GraphicsStateKey>
		{
			bool IEquatable<TextRunMapper.GraphicsStateKey>.Equals(TextRunMapper.GraphicsStateKey other)
			{
				float? left = this.StrokeAlpha;
				float? right = other.StrokeAlpha;
				if (((left.GetValueOrDefault() == right.GetValueOrDefault()) & (left != null == (right != null))))
				{
					right = this.FillAlpha;
					left = other.FillAlpha;
					return ((right.GetValueOrDefault() == left.GetValueOrDefault()) & (right != null == (left != null)));
				}
				return false;
			}

			public float? StrokeAlpha;

			public float? FillAlpha;
		}

		/// <summary>
		/// One planned insertion of replacement glyphs. Position is where the operators go, State
		/// is the anchor's text state, and Offset is the horizontal shift from the anchor. Font,
		/// FontName and FontSize are the anchor's original font, restored afterwards.
		/// </summary>
		private class GlyphRunState
		{
			public TextRunMapper.GlyphRun Glyphs;

			public PdfOperatorPosition Position;

			public ContentProcessor.GraphicsContext State;

			public float Offset;

			public float Width;

			public PdfName FontName;

			public float FontSize;

			public GrapeCity.Documents.Pdf.Text.Font Font;
		}

		/// <summary>
		/// Code holds ByteCount bytes packed high byte first; Advance is in the units MeasureRun
		/// scales.
		/// </summary>
		private class GlyphInfoEntry
		{
			public GrapeCity.Documents.Pdf.Text.Font Font;

			public int CodePoint;

			public uint Code;

			public int ByteCount;

			public float Advance;

			public bool IsWordBreak;
		}

		/// <summary>
		/// FontSize is the size written with Tf for every glyph of the run.
		/// </summary>
		private class GlyphRun : List<TextRunMapper.GlyphInfoEntry>
		{
			public float FontSize;
		}

		/// <summary>
		/// An inserted Tj whose following text needs its line matrix restored from State.
		/// </summary>
		private class PendingPosition
		{
			public PdfOperatorPosition Position;

			public ContentProcessor.GraphicsContext State;
		}

		private sealed class ReplacementVisitor
		{
			/// <summary>
			/// Always returns true so the enumeration visits every operator. An exact bounds match
			/// adds the whole operator and stops. An overlap adds the span from the first to the
			/// last glyph that is more than 95% covered or equal. A span covering every glyph is
			/// added as whole. Only the LineGroup with the operator's rotation is searched.
			/// </summary>
			internal bool MarkReplacedRuns(PdfOperatorPosition pos, OperatorBase ope)
			{
				TextRunMapper.MetricsMatcher matcher = new TextRunMapper.MetricsMatcher();
				ShowTextBase showTextBase = ope as ShowTextBase;
				if (showTextBase == null || showTextBase.GlyphRun == null)
				{
					return true;
				}
				if (!this.MetricsCache.TryGetValue(showTextBase, out matcher.Metrics))
				{
					matcher.Metrics = showTextBase.GetGlyphBounds();
					this.MetricsCache.Add(showTextBase, matcher.Metrics);
				}
				if (matcher.Metrics == null || matcher.Metrics.Count <= 0)
				{
					return true;
				}
				LineGroup line = this.Owner.Lines.FirstOrDefault(new Func<LineGroup, bool>(matcher.MatchesMetrics));
				if (line == null)
				{
					return true;
				}
				foreach (RunGroup group in line)
				{
					foreach (TextFragment fragment in group)
					{
						foreach (RunFragmentFragment runFragmentFragment in fragment.RunFragments)
						{
							if (FloatComparer.AreEqual(runFragmentFragment.BoundsR, matcher.Metrics.Box))
							{
								fragment.Entries.AddWhole(pos, showTextBase);
								return true;
							}
							if (FloatComparer.Overlaps(runFragmentFragment.BoundsR, matcher.Metrics.Box))
							{
								// first and last bound every qualifying glyph. Glyphs between them
								// are included even if they do not qualify themselves.
								int first = int.MaxValue;
								int last = int.MinValue;
								for (int i = 0; i < matcher.Metrics.Count; i++)
								{
									RectangleF bounds = matcher.Metrics[i];
									if (BitFlags.CoverRatio(runFragmentFragment.BoundsR, bounds) > 0.95f || FloatComparer.AreEqual(runFragmentFragment.BoundsR, bounds))
									{
										first = Math.Min(first, i);
										last = Math.Max(last, i);
									}
								}
								if (first <= last)
								{
									int count = last - first + 1;
									if (first == 0 && count == matcher.Metrics.Count)
									{
										fragment.Entries.AddWhole(pos, showTextBase);
										return true;
									}
									fragment.Entries.AddGlyphs(pos, showTextBase, first, last - first + 1);
								}
							}
						}
					}
				}
				return true;
			}

			public Dictionary<ShowTextBase, ShowTextBase.GlyphRunBounds> MetricsCache;

			public TextRunMapper Owner;
		}

		private sealed class LineMatcher
		{
			/// <summary>
			/// Matches on angle alone, which is how lines at the same angle share one LineGroup.
			/// </summary>
			internal bool HasSameBaseline(LineGroup x)
			{
				return FloatComparer.AreEqual(x.Angle, this.Line.Transform.Angle);
			}

			public ColorSpaces.TextLine Line;
		}

		private sealed class MetricsMatcher
		{
			/// <summary>
			/// Picks the LineGroup whose angle equals the operator's glyph rotation.
			/// </summary>
			internal bool MatchesMetrics(LineGroup x)
			{
				return FloatComparer.AreEqual(x.Angle, this.Metrics.Rotation);
			}

			public ShowTextBase.GlyphRunBounds Metrics;
		}

		private sealed class PositionShifter
		{
			/// <summary>
			/// Carries the shift parameters into the ForEachEntry callback; see ShiftPositions for
			/// the rule.
			/// </summary>
			internal void ShiftEntry(TextFragment fragment, FragmentEntry runFragment)
			{
				if (runFragment.Position.Length < this.Position.Length)
				{
					return;
				}
				int compare = PdfOperatorPosition.Compare(runFragment.Position, this.Position);
				if (compare > 0 || (compare == 0 && this.IncludeEqual))
				{
					runFragment.Position.Inc(this.Delta, this.Position.Length - 1);
				}
			}

			public PdfOperatorPosition Position;

			public bool IncludeEqual;

			public int Delta;
		}

		private sealed class FragmentSplitter
		{
			/// <summary>
			/// Creates and inserts one piece holding lineLength glyphs from index first. The first
			/// piece keeps the source's operator kind, so quote line moves and spacing stay on it;
			/// later pieces become Tj or TJ to match what ToPdfObject returns. Its text matrix is
			/// translated by the source's measured span up to first, so the piece draws where its
			/// glyphs were.
			/// </summary>
			internal ShowTextBase CreateShowText(int first, int lineLength)
			{
				GrapeCity.Documents.Pdf.Text.Font.TextLayout2 layout = this.Glyphs.Clone();
				for (int i = first; i < first + lineLength; i++)
				{
					layout.Add(this.Glyphs[i]);
				}
				object text = layout.ToPdfObject(0, layout.Count);
				ShowTextBase showTextBase = null;
				if (first == 0)
				{
					if (this.Source is ShowText)
					{
						showTextBase = new ShowText(null, null, (PdfString)text);
					}
					else if (this.Source is ShowText1)
					{
						showTextBase = new ShowText1(null, null, (PdfString)text);
					}
					else
					{
						ShowText2 showText = this.Source as ShowText2;
						if (showText != null)
						{
							showTextBase = new ShowText2(showText.WordSpacing, showText.CharSpacing, null, null, (PdfString)text);
						}
						else if (this.Source is ShowTextGlyphPositioning)
						{
							PdfString pdfString = text as PdfString;
							if (pdfString != null)
							{
								showTextBase = new ShowText(null, null, pdfString);
							}
							else
							{
								PdfArray pdfArray = text as PdfArray;
								if (pdfArray != null)
								{
									showTextBase = new ShowTextGlyphPositioning(null, null, pdfArray);
								}
							}
						}
					}
				}
				else
				{
					PdfString pdfString2 = text as PdfString;
					if (pdfString2 != null)
					{
						showTextBase = new ShowText(null, null, pdfString2);
					}
					else
					{
						PdfArray pdfArray2 = text as PdfArray;
						if (pdfArray2 != null)
						{
							showTextBase = new ShowTextGlyphPositioning(null, null, pdfArray2);
						}
					}
				}
				showTextBase.GlyphRun = layout;
				showTextBase.TextState = (ContentProcessor.GraphicsContext)this.Source.TextState.Copy();
				float tx;
				float ty;
				this.Source.MeasureSpan(0, first, out tx, out ty);
				Matrix3x2 translation = Matrix3x2.Identity;
				translation.M31 = tx;
				translation.M32 = ty;
				showTextBase.TextState.TextMatrix = Matrix3x2.Multiply(translation, showTextBase.TextState.TextMatrix);
				layout.Matrix = showTextBase.TextState.GetTextRenderingMatrix();
				// Inserting at Index and advancing Index and Position keeps the pieces in glyph
				// order in the list.
				this.Operators.Insert(this.Index, showTextBase);
				this.Index++;
				this.Position.Inc();
				return showTextBase;
			}

			/// <summary>
			/// Moves entries after the anchor by the net number of pieces added. Entries in the
			/// split group already hold their new positions and are skipped.
			/// </summary>
			internal void ShiftAfterAnchor(TextFragment fragment, FragmentEntry runFragment)
			{
				if (runFragment.Position.Length < this.Anchor.Length)
				{
					return;
				}
				if (this.Group.Contains(runFragment))
				{
					return;
				}
				if (PdfOperatorPosition.Compare(runFragment.Position, this.Anchor) > 0)
				{
					runFragment.Position.Inc(this.InsertOffset, this.Anchor.Length - 1);
				}
			}

			public GrapeCity.Documents.Pdf.Text.Font.TextLayout2 Glyphs;

			public ShowTextBase Source;

			public OperatorList Operators;

			public int Index;

			public PdfOperatorPosition Position;

			public PdfOperatorPosition Anchor;

			public List<FragmentEntry> Group;

			public int InsertOffset;
		}

		private sealed class ShowTextProcessor
		{
			/// <summary>
			/// A whole entry is only normalized. A partial one triggers a split of its operator
			/// among all entries that share it, and then the first piece is normalized. After that
			/// those entries are whole, so visiting them again only normalizes.
			/// </summary>
			internal void ProcessEntry(TextFragment x, FragmentEntry y)
			{
				TextRunMapper.SameTargetCollector collector = new TextRunMapper.SameTargetCollector();
				collector.Target = y;
				if (!collector.Target.IsPartial())
				{
					this.Owner.NormalizeShowText(this.Operators, collector.Target);
					return;
				}
				collector.Matches = new List<FragmentEntry>();
				this.Owner.ForEachEntry(new Action<TextFragment, FragmentEntry>(collector.CollectMatches), null);
				collector.Matches.Sort((FragmentEntry a, FragmentEntry b) => a.FirstGlyph - b.FirstGlyph);
				this.Owner.SplitShowText(this.Operators, collector.Matches);
				this.Owner.NormalizeShowText(this.Operators, collector.Matches[0]);
			}

			public TextRunMapper Owner;

			public OperatorList Operators;
		}

		private sealed class SameTargetCollector
		{
			/// <summary>
			/// Collects every entry that points at the same operator instance as Target.
			/// </summary>
			internal void CollectMatches(TextFragment x, FragmentEntry y)
			{
				if (!object.ReferenceEquals(y.Operator, this.Target.Operator))
				{
					return;
				}
				this.Matches.Add(y);
			}

			public FragmentEntry Target;

			public List<FragmentEntry> Matches;
		}

		private sealed class StringOperandCollector
		{
			/// <summary>
			/// Appends the glyph range as operands: a single string is added as is, and an array's
			/// items are added individually.
			/// </summary>
			internal void CollectStrings(int first, int lineLength, ref TextRunMapper.OperandItems s)
			{
				object obj = this.Entry.Operator.GlyphRun.ToPdfObject(first, lineLength);
				PdfString pdfString = obj as PdfString;
				if (pdfString != null)
				{
					s.Items.Add(pdfString);
					return;
				}
				PdfArray pdfArray = obj as PdfArray;
				if (pdfArray != null)
				{
					s.Items.AddRange(pdfArray);
				}
			}

			public FragmentEntry Entry;
		}

		private sealed class RangeCollector
		{
			/// <summary>
			/// Adds the glyph range of every partial entry on the same operator instance as the
			/// collector's entry.
			/// </summary>
			internal void CollectRanges(TextFragment x, FragmentEntry y)
			{
				if (!object.ReferenceEquals(y.Operator, this.Collector.Entry.Operator))
				{
					return;
				}
				if (!y.IsPartial())
				{
					return;
				}
				this.Ranges.Add(new OffsetRange(y.FirstGlyph, y.GlyphCount));
			}

			public List<OffsetRange> Ranges;

			public TextRunMapper.StringOperandCollector Collector;
		}

		private struct OperandItems
		{
			public PdfArray Items;
		}
	}
}
