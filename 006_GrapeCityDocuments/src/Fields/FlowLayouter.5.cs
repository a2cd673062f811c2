/*
 * Turns one paragraph's layout model into text-layout items for the flow layouter.
 * BuildParagraphItems walks the paragraph's content: it puts a list-label layout first, then
 * creates a paragraph item only when content needs one, and hands each RunLayout to AppendRun,
 * which appends text, fields, shapes and breaks. All TextLayouts are built through
 * CreateTextLayout, which maps spacing, alignment, indentation and, via ApplyTabStops, tab stops.
 * CreateTextFormat maps a Word font to a TextFormat, using CreatePen and the gradient-brush
 * helpers. The field pendingBreak is cleared whenever content is appended while breaks are
 * handled, and the ref flag continued carries a page-break split into the next layout created,
 * whose first line then stops counting as a paragraph start.
 */
#pragma warning disable CS1591
#nullable disable

using System;
using System.Collections.Generic;
using System.Drawing;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Text;
using GrapeCity.Documents.Word;
using DDColor = System.Drawing.Color;
using Font = GrapeCity.Documents.Word.Font;
using FlowDirection = GrapeCity.Documents.Text.FlowDirection;
using ParagraphAlignment = GrapeCity.Documents.Word.ParagraphAlignment;
using TabStopAlignment = GrapeCity.Documents.Text.TabStopAlignment;
using TabStopLeader = GrapeCity.Documents.Text.TabStopLeader;
using TextAlignment = GrapeCity.Documents.Text.TextAlignment;
using WrapMode = GrapeCity.Documents.Text.WrapMode;
using PraticeText = GrapeCity.Documents.Text;
using PraticeWord = GrapeCity.Documents.Word;
using Text = GrapeCity.Documents.Text;

namespace GrapeCity.Documents.Fields
{
	internal partial class FlowLayouter
	{
		/// <summary>
		/// Adds the items for one paragraph to items and returns whether it ends with visible
		/// content. item holds the current ParagraphItem and is created on first need, so a
		/// paragraph holding only bookmark field entries adds no item. Runs that follow a list
		/// label are appended into the label's own TextLayout, because EnsureParagraphItem reuses
		/// whatever item is current.
		/// </summary>
		private bool BuildParagraphItems(List<LayoutItem2> items, ParagraphLayout paragraph, ref bool continued, ObjectPlacement placement, bool isLast, bool handleBreaks)
		{
			ParagraphFormat format = paragraph.Format;
			List<ContentLayout> runs = paragraph.Items;
			ParagraphItem item = null;
			bool hasContent = false;
			if (paragraph.ListLabel != null)
			{
				// The label layout consumes continued before any run can, so a split paragraph
				// marks the label line as not a paragraph start.
				TextLayout textLayout = CreateListLabelLayout(paragraph, ref continued, placement, isLast);
				items.Add(item = new ParagraphItem(textLayout, paragraph, true));
				hasContent = true;
			}
			// Each entry is dispatched by its runtime type; entries matching none of the checks
			// are skipped.
			for (int i = 0; i < runs.Count; i++)
			{
				ContentLayout content = runs[i];
				RunLayout runLayout = content as RunLayout;
				if (runLayout != null)
				{
					AppendRun(runLayout, ref item, ref hasContent, ref continued, items, paragraph, placement, isLast, handleBreaks);
					continue;
				}
				FieldRunContext fieldRun = content as FieldRunContext;
				if (fieldRun != null)
				{
					item = EnsureParagraphItem(item, items, paragraph, ref continued, placement, isLast, hasContent);
					TextFormat fieldFormat = CreateTextFormat(fieldRun.Font, format.Bidi, paragraph, fieldRun.Source, null);
					AppendPageNumberField(item, fieldFormat, fieldRun, null);
					// Appended content cancels a waiting page break, so a later page break in
					// AppendRun emits an item again.
					if (handleBreaks)
					{
						pendingBreak = false;
					}
					hasContent = true;
					continue;
				}
				TextFieldRunContext textFieldRun = content as TextFieldRunContext;
				if (textFieldRun != null)
				{
					item = EnsureParagraphItem(item, items, paragraph, ref continued, placement, isLast, hasContent);
					TextFormat textFieldFormat = CreateTextFormat(textFieldRun.Font, format.Bidi, paragraph, textFieldRun.Source, null);
					AppendFieldRun(item, textFieldFormat, textFieldRun, null);
					if (handleBreaks)
					{
						pendingBreak = false;
					}
					hasContent = true;
					continue;
				}
				FieldLayoutContext fieldLayout = content as FieldLayoutContext;
				if (fieldLayout != null)
				{
					// Records the saved page number on the bookmark entry and stores it by Owner;
					// a later entry with the same owner replaces the earlier one. No paragraph
					// item is created here.
					BookmarkFieldInstruction entry = fieldLayout.Host;
					entry.PageNumber = _pageContext.SavedPageNumber;
					columnStates[entry.Owner] = entry;
					continue;
				}
				ParagraphMarkRun mark = content as ParagraphMarkRun;
				if (mark != null)
				{
					// The mark takes the font of the paragraph's first RunLayout, even one that
					// comes before the mark, falling back to the paragraph font and then the style
					// font.
					RunLayout firstRun = null;
					for (int j = 0; j < runs.Count; j++)
					{
						if ((firstRun = (runs[j] as RunLayout)) != null)
						{
							break;
						}
					}
					Font font = firstRun?.Font ?? (paragraph.Font ?? paragraph.Style.Font);
					item = EnsureParagraphItem(item, items, paragraph, ref continued, placement, isLast, hasContent);
					FormatState tag = mark.FormatState;
					TextFormat markFormat = CreateTextFormat(font, format.Bidi, paragraph, null, tag);
					markFormat.Font = ColorConverter.GetFont(paragraph.Context, font);
					// A zero-width space gives the layout a text run in the mark's format that
					// adds no visible width.
					item.Layout.Append("\u200B", markFormat, tag);
					AppendEmptyInlineObject(item.Layout, markFormat, tag);
					if (handleBreaks)
					{
						pendingBreak = false;
					}
					hasContent = true;
				}
			}
			if (item != null)
			{
				// hasContent can be false here with an item present, for example when the last run
				// ended in a text-wrapping break or a shape with WrapType.None. An empty line in
				// the first run's format then gives the final line a height.
				if (!hasContent)
				{
					RunLayout firstRun2 = null;
					for (int k = 0; k < runs.Count; k++)
					{
						if ((firstRun2 = (runs[k] as RunLayout)) != null)
						{
							break;
						}
					}
					if (firstRun2 != null)
					{
						Font runFont = firstRun2.Font;
						TextFormat lineFormat = CreateTextFormat(runFont, format.Bidi, paragraph, firstRun2, firstRun2.FormatState);
						lineFormat.Font = ColorConverter.GetFont(paragraph.Context, runFont);
						item.Layout.AppendLine(lineFormat);
						hasContent = true;
					}
				}
				else
				{
					// Walks the inlines backwards. Anchored objects are ignored, any other
					// non-text inline counts as text, and a TextRun counts only if it holds a
					// character other than a tab. For example, inlines "Name" then "\t\t" give
					// true, but "\t" followed by an anchored object gives false.
					List<Inline> inlines = item.Layout.Inlines;
					bool hasText = false;
					for (int index = inlines.Count - 1; index >= 0; index--)
					{
						Inline inline = inlines[index];
						if (!(inline is TextRun textRun))
						{
							if (inline is AnchoredObject)
							{
								continue;
							}
							hasText = true;
							break;
						}
						string text = textRun.Text;
						int length = text.Length;
						for (int charIndex = 0; charIndex < length; charIndex++)
						{
							if (text[charIndex] != '\t')
							{
								hasText = true;
								break;
							}
						}
						if (hasText)
						{
							break;
						}
					}
					hasContent = hasText;
				}
				if (format.KeepWithNext)
				{
					item.KeepWithNext = true;
				}
			}
			return hasContent;
		}

		/// <summary>
		/// Returns the current item, or creates and adds a paragraph item when there is none.
		/// Clearing IsContinuation on an existing item means a later page or column break in
		/// AppendRun is appended after this item instead of being inserted before it.
		/// </summary>
		private ParagraphItem EnsureParagraphItem(ParagraphItem item, List<LayoutItem2> items, ParagraphLayout paragraph, ref bool continued, ObjectPlacement placement, bool isLast, bool hasContent)
		{
			if (item != null)
			{
				item.IsContinuation = false;
			}
			else
			{
				TextLayout textLayout = CreateParagraphLayout(paragraph, ref continued, placement, isLast, hasContent);
				items.Add(item = new ParagraphItem(textLayout, paragraph, false));
			}
			return item;
		}

		/// <summary>
		/// Appends every part of one run to the current item, using a single TextFormat built for
		/// the whole run. item is written back to currentItem at the end, so the caller sees a new
		/// item, or null after a page or column break.
		/// </summary>
		private void AppendRun(RunLayout run, ref ParagraphItem currentItem, ref bool hasContent, ref bool continued, List<LayoutItem2> items, ParagraphLayout paragraph, ObjectPlacement placement, bool isLast, bool handleBreaks)
		{
			Font font = run.Font;
			FormatState tag = run.FormatState;
			TextFormat textFormat = CreateTextFormat(font, paragraph.Format.Bidi, paragraph, run, tag);
			List<RunPart> parts = run.Children;
			ParagraphItem item = currentItem;
			for (int index = 0; index < parts.Count; index++)
			{
				RunPart part = parts[index];
				FontMeasurer measurer = part as FontMeasurer;
				if (measurer != null)
				{
					// A zero-length measurer is skipped, so it never creates an empty paragraph
					// item.
					if (measurer.Length <= 0)
					{
						continue;
					}
					item = EnsureParagraphItem(item, items, paragraph, ref continued, placement, isLast, hasContent);
					AppendRunsByFont(item.Layout, textFormat, measurer, font, tag);
					if (handleBreaks)
					{
						pendingBreak = false;
					}
					hasContent = true;
					continue;
				}
				FieldRunContext fieldRun = part as FieldRunContext;
				if (fieldRun != null)
				{
					item = EnsureParagraphItem(item, items, paragraph, ref continued, placement, isLast, hasContent);
					AppendPageNumberField(item, textFormat, fieldRun, tag);
					if (handleBreaks)
					{
						pendingBreak = false;
					}
					hasContent = true;
					continue;
				}
				TextFieldRunContext textFieldRun = part as TextFieldRunContext;
				if (textFieldRun != null)
				{
					item = EnsureParagraphItem(item, items, paragraph, ref continued, placement, isLast, hasContent);
					AppendFieldRun(item, textFormat, textFieldRun, tag);
					if (handleBreaks)
					{
						pendingBreak = false;
					}
					hasContent = true;
					continue;
				}
				FieldLayoutContext fieldLayout = part as FieldLayoutContext;
				if (fieldLayout != null)
				{
					BookmarkFieldInstruction entry = fieldLayout.Host;
					entry.PageNumber = _pageContext.SavedPageNumber;
					columnStates[entry.Owner] = entry;
					continue;
				}
				if (part is ParagraphMarkRun)
				{
					item = EnsureParagraphItem(item, items, paragraph, ref continued, placement, isLast, hasContent);
					AppendEmptyInlineObject(item.Layout, textFormat, tag);
					if (handleBreaks)
					{
						pendingBreak = false;
					}
					hasContent = true;
					continue;
				}
				ShapeLayoutInfo shapeInfo = part as ShapeLayoutInfo;
				if (shapeInfo != null)
				{
					item = EnsureParagraphItem(item, items, paragraph, ref continued, placement, isLast, hasContent);
					AppendFloatingObject(item, placement, textFormat, shapeInfo, tag, handleBreaks);
					if (handleBreaks)
					{
						pendingBreak = false;
					}
					// Shapes that do not wrap text leave hasContent unchanged, so they alone do
					// not make the paragraph count as having content.
					if (shapeInfo.WrapMode != WrapType.None)
					{
						hasContent = true;
					}
					continue;
				}
				BreakRun breakRun = part as BreakRun;
				if (breakRun == null)
				{
					continue;
				}
				BreakType breakType = breakRun.Type;
				switch (breakType)
				{
				// A text-wrapping break appends a soft line break and resets hasContent, so a
				// paragraph ending on it still gets an empty closing line in BuildParagraphItems.
				case BreakType.TextWrapping:
					item = EnsureParagraphItem(item, items, paragraph, ref continued, placement, isLast, hasContent);
					item.Layout.AppendSoftBreak(textFormat);
					hasContent = false;
					break;
				default:
					// Page and column breaks are dropped when handleBreaks is false.
					if (!handleBreaks)
					{
						break;
					}
					LayoutItem2 breakItem = null;
					ParagraphItem previous = null;
					// previous is the last item only when it is a ParagraphItem still flagged
					// IsContinuation, meaning nothing has been appended to it yet.
					int lastIndex = items.Count - 1;
					if (lastIndex >= 0)
					{
						previous = (items[lastIndex] as ParagraphItem);
						if (previous != null && !previous.IsContinuation)
						{
							previous = null;
						}
					}
					if (breakType == BreakType.Column)
					{
						breakItem = new LayoutItem2(ItemKind.ColumnBreak, false, false);
						hasContent = false;
					}
					else if (breakType == BreakType.Page)
					{
						// When a continuation item exists, the break goes in front of it and its
						// first line is marked as not a paragraph start now. Otherwise continued
						// is set, so the next layout created in this paragraph gets that mark.
						if (previous != null)
						{
							previous.Layout.FirstLineIsStartOfParagraph = false;
							continued = false;
						}
						else
						{
							continued = true;
						}
						// A waiting pendingBreak absorbs this page break: the flag is cleared and
						// no break item is added. continue also skips the flag reset at the end of
						// the loop.
						if (pendingBreak)
						{
							pendingBreak = false;
							continue;
						}
						breakItem = new LayoutItem2(ItemKind.PageBreak, false, false);
						hasContent = true;
					}
					// Inserting at lastIndex puts the break before the untouched continuation
					// item. Otherwise the current item is closed so its lines neither start nor
					// end the paragraph, and item becomes null. The next content then opens a new
					// item, whose first line is not a paragraph start because hasContent is true
					// after a page break.
					if (previous != null)
					{
						items.Insert(lastIndex, breakItem);
					}
					else
					{
						items.Add(breakItem);
						if (item != null)
						{
							item.IsFirstLine = false;
							item.IsLastLine = false;
							item.IsSplit = false;
							item.Layout.LastLineIsEndOfParagraph = false;
							item = null;
						}
					}
					break;
				}
				if (handleBreaks)
				{
					pendingBreak = false;
				}
			}
			currentItem = item;
		}

		/// <summary>
		/// Builds the layout for a paragraph item. Its first line is not a paragraph start when
		/// content already came earlier in the same paragraph or when continued is set. continued
		/// is consumed in either case.
		/// </summary>
		private TextLayout CreateParagraphLayout(ParagraphLayout paragraph, ref bool continued, ObjectPlacement placement, bool isLast, bool hasContent)
		{
			float defaultTabStop = paragraph.Context.Settings.DefaultTabStop;
			float tabStopLimit = paragraph.Context.TabStopLimit;
			TextLayout textLayout = CreateTextLayout(paragraph.Format, paragraph, placement, null, defaultTabStop, tabStopLimit, isLast, paragraph.SameSectionAsNext, paragraph.MatchesNextBorders);
			textLayout.DefaultTabStops = defaultTabStop;
			if (hasContent | continued)
			{
				textLayout.FirstLineIsStartOfParagraph = false;
				continued = false;
			}
			return textLayout;
		}

		/// <summary>
		/// Builds a layout holding only the list label text. When the label font sets neither a
		/// size nor a complex-script size, the paragraph's size overrides apply. The label's own
		/// Font then replaces the resolved font.
		/// </summary>
		private TextLayout CreateListLabelLayout(ParagraphLayout paragraph, ref bool continued, ObjectPlacement placement, bool isLast)
		{
			ListLabel listLabel = paragraph.ListLabel;
			float defaultTabStop = paragraph.Context.Settings.DefaultTabStop;
			float tabStopLimit = paragraph.Context.TabStopLimit;
			TextLayout textLayout = CreateTextLayout(paragraph.Format, paragraph, placement, listLabel, defaultTabStop, tabStopLimit, isLast, paragraph.SameSectionAsNext, paragraph.MatchesNextBorders);
			textLayout.DefaultTabStops = defaultTabStop;
			if (continued)
			{
				textLayout.FirstLineIsStartOfParagraph = false;
				continued = false;
			}
			Font font = listLabel.LabelFont;
			TextFormat textFormat;
			if (!font.IsSizeSet && !font.IsSizeBiSet)
			{
				textFormat = CreateTextFormat(font, paragraph.Format.Bidi, paragraph, null, null, paragraph.FontSizeOverride, paragraph.FontSizeBiOverride);
			}
			else
			{
				textFormat = CreateTextFormat(font, paragraph.Format.Bidi, paragraph, null, null);
			}
			textFormat.Font = listLabel.Font;
			textLayout.Append(paragraph.ListLabelText, textFormat);
			return textLayout;
		}

		/// <summary>
		/// Builds a one-line layout for a paragraph with no runs. With default tab stop 0,
		/// CreateTextLayout skips ApplyTabStops, so no tab stops are set.
		/// </summary>
		private TextLayout CreateEmptyParagraphLayout(ParagraphLayout paragraph, ref bool continued, PraticeWord.Style style, ObjectPlacement placement, bool isLast)
		{
			Font font = paragraph.Font ?? style.Font;
			ParagraphFormat format = paragraph.Format;
			TextLayout textLayout = CreateTextLayout(format, paragraph, placement, null, 0f, 0f, isLast, paragraph.SameSectionAsNext, paragraph.MatchesNextBorders);
			if (continued)
			{
				textLayout.FirstLineIsStartOfParagraph = false;
				continued = false;
			}
			TextFormat textFormat = CreateTextFormat(font, format.Bidi, null, null, null, paragraph.FontSizeOverride, paragraph.FontSizeBiOverride);
			textFormat.Font = ColorConverter.GetFont(paragraph.Context, font);
			textLayout.AppendLine(textFormat);
			return textLayout;
		}

		/// <summary>
		/// Builds a one-line layout from a style alone. With no paragraph, left-aligned placement
		/// and last-line spacing honoured, there are no tab stops, no character-unit indent, and
		/// spacing-after depends only on the style's settings.
		/// </summary>
		private TextLayout CreateStyleLayout(LayoutContext context, PraticeWord.Style style)
		{
			Font font = style.Font;
			ParagraphFormat paragraphFormat = style.ParagraphFormat;
			TextLayout textLayout = CreateTextLayout(paragraphFormat, null, ObjectPlacement.LeftAligned, null, 0f, 0f, true, false, false);
			TextFormat textFormat = CreateTextFormat(font, paragraphFormat.Bidi, null, null, null);
			textFormat.Font = ColorConverter.GetFont(context, font);
			textLayout.AppendLine(textFormat);
			return textLayout;
		}

		/// <summary>
		/// Creates a word-wrapping TextLayout from a paragraph format. paragraph may be null; then
		/// the character-unit first-line indent is not applied. sameAsNext and autoSpacingAfter
		/// only affect the space after the paragraph.
		/// </summary>
		private TextLayout CreateTextLayout(ParagraphFormat format, ParagraphLayout paragraph, ObjectPlacement placement, ListLabel listLabel, float defaultTabStop, float tabStopLimit, bool honorLastLineSpacing, bool sameAsNext, bool autoSpacingAfter)
		{
			Spacing spacing = format.Spacing;
			if (placement == ObjectPlacement.Centered)
			{
				honorLastLineSpacing = true;
			}
			Indentation indentation = format.Indentation;
			TextLayout textLayout = new TextLayout(72f)
			{
				AddSpacingAfterLastLine = true,
				CanSkipFirstLineWithIndentation = true,
				FirstLineIndent = indentation.FirstLineIndent,
				HonorLastLineSpacing = honorLastLineSpacing,
				LineGapBeforeFirstLine = true,
				RightToLeft = format.Bidi,
				WrapMode = WrapMode.WordWrap,
				FontCollection = fontCollection
			};
			// A first-line indent in character units is used only when no absolute indent is set.
			// One character is the font's average width scaled to the font size. For example,
			// AvgCharWidth 1000, UnitsPerEm 2048 and size 12 give about 5.86 per character, so 2
			// units give about 11.72.
			if (paragraph != null && textLayout.FirstLineIndent == 0f && indentation.CharacterUnitFirstLineIndent != 0f)
			{
				PraticeWord.Style style = paragraph.Style;
				if (style != null)
				{
					Font font = paragraph.Font ?? style.Font;
					Text.Font textFont = ColorConverter.GetFont(paragraph.Context, font);
					if (textFont != null)
					{
						float charWidth = textFont.AvgCharWidth * font.Size / textFont.UnitsPerEm;
						textLayout.FirstLineIndent = charWidth * indentation.CharacterUnitFirstLineIndent;
					}
				}
			}
			switch (placement)
			{
			case ObjectPlacement.LeftAligned:
			case ObjectPlacement.Flipped:
			case ObjectPlacement.Inverted:
				textLayout.FlowDirection = FlowDirection.LeftToRight;
				break;
			case ObjectPlacement.Stacked:
			case ObjectPlacement.Centered:
				textLayout.FlowDirection = FlowDirection.RightToLeft;
				break;
			}
			// Tab stops are built only for a positive default interval; the empty and style
			// layouts pass 0 and get none.
			if (defaultTabStop > 0.1f)
			{
				ApplyTabStops(textLayout, format.TabStops, listLabel, indentation, defaultTabStop, tabStopLimit);
			}
			// Space after is skipped when the next paragraph has the same style and the format
			// removes spacing between such paragraphs. Auto spacing applies only when
			// autoSpacingAfter is true; otherwise ParagraphSpacing keeps its default.
			if (!sameAsNext || !spacing.NoSpaceBetweenParagraphsOfSameStyle)
			{
				if (!spacing.SpaceAfterAuto)
				{
					textLayout.ParagraphSpacing = spacing.SpaceAfter;
				}
				else if (autoSpacingAfter)
				{
					textLayout.ParagraphSpacing = 14f;
				}
			}
			switch (spacing.LineSpacingRule)
			{
			case LineSpacingRule.AtLeast:
				textLayout.MinimalLineSpacing = spacing.LineSpacing;
				break;
			case LineSpacingRule.Exact:
				textLayout.UniformLineSpacing = spacing.LineSpacing;
				break;
			case LineSpacingRule.Auto:
				textLayout.LineSpacingScaleFactor = spacing.LineSpacing;
				break;
			}
			switch (format.Alignment)
			{
			case ParagraphAlignment.Left:
			case ParagraphAlignment.Start:
				textLayout.TextAlignment = TextAlignment.Leading;
				break;
			case ParagraphAlignment.Right:
			case ParagraphAlignment.End:
				textLayout.TextAlignment = TextAlignment.Trailing;
				break;
			case ParagraphAlignment.Center:
				textLayout.TextAlignment = TextAlignment.Center;
				break;
			// Justified text gets no character extension, while distributed text also stretches
			// characters and spaces.
			case ParagraphAlignment.Both:
				textLayout.TextAlignment = TextAlignment.Justified;
				textLayout.JustifiedTextExtension = 0f;
				break;
			case ParagraphAlignment.Distribute:
				textLayout.TextAlignment = TextAlignment.Distributed;
				textLayout.JustifiedTextExtension = 100f;
				textLayout.JustifiedSpaceExtension = 1.5f;
				break;
			}
			return textLayout;
		}

		/// <summary>
		/// Converts Word tab stops, which Word measures from the margin, into TextLayout stops by
		/// adding offset. Word stops must increase: any at or before position plus 0.1 are ignored,
		/// as are bar, clear and decimal stops. For example, left indent 36 and first-line indent
		/// -18 give a stop at 18 and offset -18, so a Word stop at 72 becomes 54.
		/// </summary>
		private static void ApplyTabStops(TextLayout layout, TabStopCollection wordTabStops, ListLabel listLabel, Indentation indentation, float defaultTabStop, float tabStopLimit)
		{
			List<PraticeText.TabStop> stops = new List<PraticeText.TabStop>();
			float offset = 0f;
			float position = 0f;
			float firstLineIndent = layout.FirstLineIndent;
			float leftIndent = indentation.LeftIndent;
			if (listLabel != null && listLabel.Alignment != TabStopAlignment.Leading)
			{
				if (firstLineIndent < 0f)
				{
					firstLineIndent = (layout.FirstLineIndent = firstLineIndent - 36f);
					stops.Add(new PraticeText.TabStop(36f, listLabel.Alignment, TabStopLeader.None));
					offset = -firstLineIndent;
					stops.Add(new PraticeText.TabStop(offset, TabStopAlignment.Leading, TabStopLeader.None));
					position = offset + leftIndent;
				}
				else
				{
					layout.FirstLineIndent = 0f;
					stops.Add(new PraticeText.TabStop(firstLineIndent, listLabel.Alignment, TabStopLeader.None));
					position = firstLineIndent + leftIndent;
				}
			}
			else if (firstLineIndent < 0f)
			{
				offset = -firstLineIndent;
				stops.Add(new PraticeText.TabStop(offset, TabStopAlignment.Leading, TabStopLeader.None));
				position = offset + leftIndent;
			}
			offset -= leftIndent;
			foreach (PraticeWord.TabStop tabStop in wordTabStops)
			{
				bool skip = false;
				TabStopAlignment alignment = TabStopAlignment.Leading;
				switch (tabStop.Alignment)
				{
				case PraticeWord.TabStopAlignment.Bar:
				case PraticeWord.TabStopAlignment.Clear:
				case PraticeWord.TabStopAlignment.Decimal:
					skip = true;
					break;
				case PraticeWord.TabStopAlignment.Left:
				case PraticeWord.TabStopAlignment.List:
					alignment = TabStopAlignment.Leading;
					break;
				case PraticeWord.TabStopAlignment.Center:
					alignment = TabStopAlignment.Center;
					break;
				case PraticeWord.TabStopAlignment.Right:
					alignment = TabStopAlignment.Trailing;
					break;
				}
				TabStopLeader leader = TabStopLeader.None;
				switch (tabStop.Leader)
				{
				case PraticeWord.TabStopLeader.Dot:
					leader = TabStopLeader.Dot;
					break;
				case PraticeWord.TabStopLeader.Dashe:
					leader = TabStopLeader.Dash;
					break;
				case PraticeWord.TabStopLeader.Line:
					leader = TabStopLeader.Line;
					break;
				case PraticeWord.TabStopLeader.MiddleDot:
					leader = TabStopLeader.MiddleDot;
					break;
				}
				if (!skip && tabStop.Position > position + 0.1f)
				{
					position = tabStop.Position;
					if (position + offset > 0.1f)
					{
						stops.Add(new PraticeText.TabStop(position + offset, alignment, leader));
					}
				}
			}
			// Default stops are generated only when offset is non-zero, at each multiple of
			// defaultTabStop strictly after the last position, up to tabStopLimit. Multiples that
			// map to 0.1 or less are skipped. Continuing the example with interval 36: 108 becomes
			// 90, then 144 becomes 126, and so on.
			if (Math.Abs(offset) > 0.1f)
			{
				while (true)
				{
					position = (float)Math.Ceiling((position + 0.1f) / defaultTabStop) * defaultTabStop;
					if (position + offset <= 0.1f)
					{
						continue;
					}
					if (position >= tabStopLimit)
					{
						break;
					}
					stops.Add(new PraticeText.TabStop(position + offset, TabStopAlignment.Leading, TabStopLeader.None));
				}
			}
			// TabStops is left untouched when no stop was produced.
			if (stops.Count > 0)
			{
				layout.TabStops = stops;
			}
		}

		/// <summary>
		/// Maps a Word font to a TextFormat. When bidi is set, the complex-script size, bold and
		/// italic are used, and fontSize or fontSizeBi override the font's own size. Scaling is a
		/// percentage, so 100 gives a width factor of 1.0.
		/// </summary>
		private static TextFormat CreateTextFormat(Font font, bool bidi, ParagraphLayout paragraph, RunLayout run, FormatState tag, float? fontSize = null, float? fontSizeBi = null)
		{
			TextFormat textFormat = new TextFormat();
			textFormat.CharWidthFactor = 0.01f * font.Scaling;
			textFormat.GlyphAdvanceOffset = font.Spacing;
			textFormat.TransverseOffset = font.Position;
			textFormat.Underline = font.Underline != PraticeWord.Underline.None;
			textFormat.Strikethrough = font.StrikeThrough;
			textFormat.UseHorizontalMetricsForVerticalText = true;
			textFormat.FontFeatures = new FontFeature[2]
			{
				new FontFeature((FeatureTag)150, false),
				new FontFeature((FeatureTag)152, false)
			};
			if (!bidi)
			{
				textFormat.FontSize = (fontSize ?? font.Size);
				textFormat.FontItalic = font.Italic;
				textFormat.FontBold = font.Bold;
			}
			else
			{
				textFormat.FontSize = (fontSizeBi ?? font.SizeBi);
				textFormat.FontItalic = font.ItalicBi;
				textFormat.FontBold = font.BoldBi;
			}
			// Small caps are drawn at three quarters of the chosen size.
			if (font.SmallCaps)
			{
				textFormat.FontSize *= 0.75f;
			}
			if (font.EastAsianLayout.HorizontalInVertical)
			{
				textFormat.UprightInVerticalText = true;
				textFormat.TextRunAsCluster = true;
			}
			// Background priority: a format-state marker wins, then the highlight colour, then the
			// run's shading, which applies only while the background is still empty.
			textFormat.BackColor = DDColor.Empty;
			if (tag != null && tag.Marker != null)
			{
				textFormat.BackColor = AlertRedFill;
			}
			else if (font != null)
			{
				HighlightColor highlightColor = font.HighlightColor;
				if (highlightColor != HighlightColor.None)
				{
					textFormat.BackColor = HighlightPalette[(int)highlightColor];
				}
			}
			if (run != null && run.Shading != null && textFormat.BackColor.IsEmpty)
			{
				textFormat.BackColor = run.Shading.ToColor();
			}
			// When the font colour is empty, the paragraph's BackColor is used if set. Otherwise
			// black or white is chosen against the background, using weighted luma with threshold
			// 90. For example, background (0,0,128) scores 14.6 and gives white, while (255,255,0)
			// scores about 226 and gives black.
			textFormat.ForeColor = font.Color.RGB;
			if (textFormat.ForeColor.IsEmpty)
			{
				if (paragraph != null && !paragraph.BackColor.IsEmpty)
				{
					textFormat.ForeColor = paragraph.BackColor;
				}
				else
				{
					DDColor background = textFormat.BackColor;
					if (background.IsEmpty && paragraph != null)
					{
						background = paragraph.Shading.ToColor();
						if (background.IsEmpty)
						{
							background = paragraph.TextColor;
						}
					}
					if (!background.IsEmpty)
					{
						textFormat.ForeColor = (background.R * 0.299f + background.G * 0.587f + background.B * 0.114f > 90f) ? DDColor.Black : DDColor.White;
					}
					else
					{
						textFormat.ForeColor = DDColor.Black;
					}
				}
			}
			PraticeWord.FillFormat colorFill = font.Color.Fill;
			// A solid colour fill turns its transparency into alpha, so transparency 0.25 gives
			// alpha (0.75 × 255 + 0.5) = 191.
			if (colorFill != null && colorFill.Type == FillType.Solid)
			{
				textFormat.ForeColor = DDColor.FromArgb((int)((1f - colorFill.SolidFill.Transparency) * 255f + 0.5f), textFormat.ForeColor);
			}
			PraticeWord.LineFormatBase line = font.Line;
			if (line.Fill.Type == FillType.Solid)
			{
				textFormat.StrokePen = CreatePen(line);
			}
			PraticeWord.FillFormat fill = font.Fill;
			// A font with no fill but a solid outline is drawn hollow. Linear and circular
			// gradients become fill brushes, and other gradient types leave the brush unset.
			if (fill.Type == FillType.NoFill && textFormat.StrokePen != null)
			{
				textFormat.Hollow = true;
			}
			else if (fill.Type == FillType.Gradient)
			{
				PraticeWord.GradientFill gradientFill = fill.GradientFill;
				if (gradientFill.Type == GradientType.Linear)
				{
					textFormat.FillBrush = CreateLinearGradientBrush(gradientFill);
				}
				else if (gradientFill.Type == GradientType.Circle)
				{
					textFormat.FillBrush = CreateRadialGradientBrush(gradientFill);
				}
			}
			switch (font.VerticalPosition)
			{
			case PraticeWord.VerticalTextPosition.Superscript:
				textFormat.Superscript = true;
				break;
			case PraticeWord.VerticalTextPosition.Subscript:
				textFormat.Subscript = true;
				break;
			}
			return textFormat;
		}

		/// <summary>
		/// Builds an outline pen from a Word line format. Colour alpha comes from transparency as
		/// in CreateTextFormat, unknown caps map to flat, and unknown joins map to miter. The miter
		/// limit is a percentage, so 800 gives 8.
		/// </summary>
		private static GrapeCity.Documents.Drawing.Pen CreatePen(PraticeWord.LineFormatBase line)
		{
			DDColor color = line.Fill.SolidFill.RGB;
			color = DDColor.FromArgb((int)((1f - line.Fill.SolidFill.Transparency) * 255f + 0.5f), color);
			PraticeWord.LineCapType capType = line.CapType;
			PenLineCap lineCap = PenLineCap.Flat;
			switch (capType)
			{
			case PraticeWord.LineCapType.Round:
				lineCap = PenLineCap.Round;
				break;
			case PraticeWord.LineCapType.Square:
				lineCap = PenLineCap.Square;
				break;
			}
			GrapeCity.Documents.Drawing.Pen pen = new GrapeCity.Documents.Drawing.Pen(color, line.Width)
			{
				LineCap = lineCap
			};
			switch (line.JoinType)
			{
			case PraticeWord.LineJoinType.Round:
				pen.LineJoin = PenLineJoin.Round;
				break;
			case PraticeWord.LineJoinType.Bevel:
				pen.LineJoin = PenLineJoin.Bevel;
				break;
			default:
				pen.LineJoin = PenLineJoin.Miter;
				break;
			}
			pen.MiterLimit = line.MiterLimitPercent * 0.01f;
			PraticeWord.LineDashType dashType = line.DashType;
			// Only dash types 1 to 10 get a pattern; it comes from the round-cap table unless the
			// cap is flat. Other values leave a solid pen.
			if ((int)dashType >= 1 && (int)dashType <= 10)
			{
				pen.DashPattern = ((lineCap != PenLineCap.Flat) ? LineRenderer.RoundDashPatterns[(int)dashType] : LineRenderer.FlatDashPatterns[(int)dashType]);
			}
			return pen;
		}

		/// <summary>
		/// The first and last stops become the brush's end colours. Inner stops become
		/// GradientStops with positions turned from percent to 0..1, and the list stays null when
		/// there are no inner stops. The brush needs at least one stop, since stops[0] and
		/// stops[last] are read.
		/// </summary>
		private static GrapeCity.Documents.Drawing.LinearGradientBrush CreateLinearGradientBrush(PraticeWord.GradientFill gradient)
		{
			PraticeWord.GradientStopList stops = gradient.Stops;
			int last = stops.Count - 1;
			List<GrapeCity.Documents.Drawing.GradientStop> middleStops = null;
			if (last > 1)
			{
				middleStops = new List<GrapeCity.Documents.Drawing.GradientStop>(last - 1);
				for (int i = 1; i < last; i++)
				{
					PraticeWord.GradientStop gradientStop = stops[i];
					middleStops.Add(new GrapeCity.Documents.Drawing.GradientStop(ColorConverter.ToColor(gradientStop.Color), gradientStop.Position * 0.01f));
				}
			}
			// Adding 360 before taking the absolute value keeps angles down to -360 positive. The
			// angle is then split into a 45-degree octant and a remainder, and the octant is taken
			// modulo 8. For example, 30 gives 390, octant 8 → 0, remainder 30, so the brush runs
			// from (0,0) to (1, tan 30° ≈ 0.577). An angle of 0 gives (0,0) to (1,0).
			float angle = Math.Abs(gradient.Angle + 360f);
			int octant = (int)(angle / 45f);
			float remainder = angle - 45f * octant;
			float startX;
			float endX;
			float startY;
			float endY;
			switch (octant % 8)
			{
			default:
				startX = 0f;
				endX = 1f;
				startY = 0f;
				// 0.017453292 is π/180, which turns degrees into radians. In every octant one
				// coordinate follows the tangent, so the end point stays on an edge of the unit
				// square.
				endY = (float)Math.Tan(remainder * 0.017453292f);
				break;
			case 1:
				startY = 0f;
				endY = 1f;
				startX = 0f;
				endX = (float)Math.Tan((45f - remainder) * 0.017453292f);
				break;
			case 2:
				startY = 0f;
				endY = 1f;
				startX = 1f;
				endX = 1f - (float)Math.Tan(remainder * 0.017453292f);
				break;
			case 3:
				startX = 1f;
				endX = 0f;
				startY = 0f;
				endY = (float)Math.Tan((45f - remainder) * 0.017453292f);
				break;
			case 4:
				startX = 1f;
				endX = 0f;
				startY = 1f;
				endY = 1f - (float)Math.Tan(remainder * 0.017453292f);
				break;
			case 5:
				startY = 1f;
				endY = 0f;
				startX = 1f;
				endX = 1f - (float)Math.Tan((45f - remainder) * 0.017453292f);
				break;
			case 6:
				startY = 1f;
				endY = 0f;
				startX = 0f;
				endX = (float)Math.Tan(remainder * 0.017453292f);
				break;
			case 7:
				startX = 0f;
				endX = 1f;
				startY = 1f;
				endY = 1f - (float)Math.Tan((45f - remainder) * 0.017453292f);
				break;
			}
			return new GrapeCity.Documents.Drawing.LinearGradientBrush(ColorConverter.ToColor(stops[0].Color), new PointF(startX, startY), ColorConverter.ToColor(stops[last].Color), new PointF(endX, endY))
			{
				GradientStops = middleStops
			};
		}

		/// <summary>
		/// Inner stops are handled as in the linear brush. The fill rectangle's edges are
		/// percentages, and the start circle's centre is the middle of that rectangle in 0..1
		/// units. For example, edges 50/50 give (50 + 100 − 50) × 0.005 = 0.5, and left 100 with
		/// right 0 gives 1.0.
		/// </summary>
		private static GrapeCity.Documents.Drawing.RadialGradientBrush CreateRadialGradientBrush(PraticeWord.GradientFill gradient)
		{
			PraticeWord.GradientStopList stops = gradient.Stops;
			int last = stops.Count - 1;
			List<GrapeCity.Documents.Drawing.GradientStop> middleStops = null;
			if (last > 1)
			{
				middleStops = new List<GrapeCity.Documents.Drawing.GradientStop>(last - 1);
				for (int i = 1; i < last; i++)
				{
					PraticeWord.GradientStop gradientStop = stops[i];
					middleStops.Add(new GrapeCity.Documents.Drawing.GradientStop(ColorConverter.ToColor(gradientStop.Color), gradientStop.Position * 0.01f));
				}
			}
			PraticeWord.EdgeExtent fillRectangle = gradient.FillRectangle;
			float leftEdge = fillRectangle.LeftEdge;
			float rightEdge = fillRectangle.RightEdge;
			float topEdge = fillRectangle.TopEdge;
			float bottomEdge = fillRectangle.BottomEdge;
			return new GrapeCity.Documents.Drawing.RadialGradientBrush(ColorConverter.ToColor(stops[0].Color), ColorConverter.ToColor(stops[last].Color))
			{
				GradientStops = middleStops,
				CenterOfStartCircle = new PointF((leftEdge + 100f - rightEdge) * 0.005f, (topEdge + 100f - bottomEdge) * 0.005f),
				CoverRectangle = true
			};
		}
	}
}
