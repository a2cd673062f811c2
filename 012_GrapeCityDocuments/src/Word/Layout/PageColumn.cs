/*
 * Holds the ordered blocks laid out in one column, header/footer or text frame and paints them in
 * two passes. Paint first walks the text fragments to draw paragraph borders and background fills,
 * and a run of fragments with IsHidden set shares one bordered box. The box coordinates come from
 * one of five branches chosen by the direction fixed at construction. Paint then paints the blocks
 * that are not fragments, and Draw draws every visible block in list order. Release releases each
 * block before the base element.
 */
using System.Collections.Generic;
using System.Drawing;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Layout;
using GrapeCity.Documents.Rendering;
using GrapeCity.Documents.Text;
namespace GrapeCity.Documents.Word.Layout
{
	/// <summary>
	/// The constructors set at most one of column, headerFooter and frame. The direction field
	/// decides how Paint maps line positions, margins and insets onto page coordinates.
	/// </summary>
	public class PageColumn : LayoutElement
	{
		/// <summary>
		/// Created by every constructor and handed out by reference through Blocks, so callers fill
		/// it directly. Order matters: Paint groups neighbouring fragments and looks one element
		/// ahead.
		/// </summary>
		private readonly List<BlockElement> blocks;

		/// <summary>
		/// Readonly, set once by a constructor. Paint switches on it; any value other than a, d, c,
		/// e or b skips the border and fill pass entirely.
		/// </summary>
		private readonly TextDirection direction;

		/// <summary>
		/// Set only by the TextColumn constructor and null otherwise; headerFooter and frame below
		/// follow the same rule for their own constructors.
		/// </summary>
		private readonly TextColumn column;

		private readonly HeaderFooter headerFooter;

		private readonly TextFrame frame;

		public TextColumn WordColumn => column;

		public HeaderFooter WordHeaderFooter => headerFooter;

		public TextFrame WordFrame => frame;

		public List<BlockElement> Blocks => blocks;

		/// <summary>
		/// Chaining with rotated false already yields direction a, so header and footer columns are
		/// never rotated.
		/// </summary>
		internal PageColumn(HeaderFooter headerFooter)
			: this(rotated: false, inverted: false)
		{
			this.headerFooter = headerFooter;
			direction = TextDirection.a;
		}

		internal PageColumn(TextColumn column, bool rotated, bool inverted)
			: this(rotated, inverted)
		{
			this.column = column;
		}

		/// <summary>
		/// Not rotated gives a whatever inverted is; rotated and not inverted gives e; rotated and
		/// inverted gives b. For example, (true, true) selects b.
		/// </summary>
		internal PageColumn(bool rotated, bool inverted)
		{
			blocks = new List<BlockElement>();
			if (!rotated)
			{
				direction = TextDirection.a;
			}
			else if (!inverted)
			{
				direction = TextDirection.e;
			}
			else
			{
				direction = TextDirection.b;
			}
		}

		/// <summary>
		/// The only constructor that takes a direction directly, so it is the only way to reach the
		/// d and c branches of Paint.
		/// </summary>
		internal PageColumn(TextFrame frame, TextDirection direction)
		{
			blocks = new List<BlockElement>();
			this.frame = frame;
			this.direction = direction;
		}

		/// <summary>
		/// Children are released before the base element, while the list is still intact.
		/// </summary>
		internal override void Release()
		{
			List<BlockElement> list = blocks;
			for (int i = 0; i < list.Count; i++)
			{
				list[i].Release();
			}
			base.Release();
		}

		/// <summary>
		/// Borders and fills are painted per run of fragments. A run opens at the first drawable
		/// fragment and closes at the first one whose IsHidden is false. The local state carries
		/// the run's box edges across loop iterations.
		/// </summary>
		internal override void Paint(GcGraphics graphics)
		{
			if (!base.IsVisible)
			{
				// An invisible column paints neither fragment borders nor child blocks.
				return;
			}
			List<BlockElement> list = blocks;
			int count = list.Count;
			// count becomes the last valid index, so the look-ahead below only runs when a
			// following element exists.
			count--;
			// left/right/top/bottom are the run's box edges. edgeTop/edgeLeft mark where the next
			// side-border segment starts. fillTop/fillLeft mark where the pending background fill
			// starts.
			float left = 0f;
			float right = 0f;
			float top = 0f;
			float bottom = 0f;
			float edgeTop = 0f;
			float fillTop = 0f;
			float edgeLeft = 0f;
			float fillLeft = 0f;
			// inGroup is true while a bordered run is open and its closing edge is still undrawn.
			// fillOpen is true while a fill start is recorded but not yet painted.
			bool inGroup = false;
			bool fillOpen = false;
			TextDirection textDirection = direction;
			switch (textDirection)
			{
			case TextDirection.a:
			{
				for (int index = 0; index < list.Count; index++)
				{
					BlockElement block = list[index];
					TextFragment fragment = block as TextFragment;
					// Fragments without a Rect, and blocks that are not fragments, are skipped
					// here. Non-fragment blocks are painted in the final loop.
					if (fragment != null && block.Rect != null)
					{
						// If a hidden fragment is followed by a fragment with no Rect, no area or
						// no lines, it is treated as visible and not a break, so the run closes
						// here. These flags are written back onto the fragment, so they stay
						// changed after Paint. Nothing changes when the next element is not a
						// TextFragment.
						if (fragment.IsHidden && index < count)
						{
							TextFragment next = list[index + 1] as TextFragment;
							if (next != null)
							{
								LayoutRect nextRect = next.Rect;
								if (nextRect == null || !nextRect.HasArea || next.TextLayout.Lines.Count == 0)
								{
									fragment.IsHidden = false;
									fragment.IsBreak = false;
								}
							}
						}
						TextLayout layout = fragment.TextLayout;
						IReadOnlyList<TextLine> lines = fragment.TextLayout.Lines;
						LayoutRect rect = block.Rect;
						// An empty or zero-area fragment leaves inGroup and fillOpen untouched, so
						// a run simply continues past it.
						if (lines.Count <= 0 || !rect.HasArea)
						{
							continue;
						}
						CellBorders borders = fragment.LayoutInfo;
						// The first fragment of a run fixes the box's left and right edges and its
						// top edge for the whole run.
						if (!inGroup)
						{
							fillOpen = true;
							inGroup = true;
							// The insets push the border outward from the text extent. For
							// example, P0X 50, MarginLeft 10 and LeftInset 4 give left = 56.
							left = rect.P0X + layout.MarginLeft - borders.LeftInset;
							// Same pattern on the right: P0X 50, MaxWidth 300, MarginRight 10 and
							// RightInset 4 give right = 344.
							right = rect.P0X + layout.MaxWidth.Value - layout.MarginRight + borders.RightInset;
							// The top edge is the first line's position minus the top inset.
							edgeTop = rect.P0Y + lines[0].Position - borders.TopInset;
							fillTop = edgeTop;
							if (borders.HasTop)
							{
								float topWidth = borders.Top.Length;
								// Centring the line half its width above edgeTop keeps the whole
								// stroke outside the box. The corners fill the square between the
								// outer border edge and the box edge.
								borders.Top.DrawHorizontalEnd(graphics, edgeTop - topWidth * 0.5f, left, right);
								if (borders.HasLeft)
								{
									BorderEdge.DrawTopLeftCorner(graphics, borders.Top, borders.Left, left - borders.Left.Length, edgeTop - topWidth, left, edgeTop);
								}
								if (borders.HasRight)
								{
									BorderEdge.DrawTopRightCorner(graphics, borders.Top, borders.Right, right, edgeTop - topWidth, right + borders.Right.Length, edgeTop);
								}
							}
						}
						else
						{
							// A continuing fragment opens a new fill at its first line only if an
							// earlier fragment in the run already painted the pending fill.
							float lineTop = rect.P0Y + lines[0].Position;
							if (!fillOpen)
							{
								fillOpen = true;
								fillTop = lineTop;
							}
							// Between fragments of a run, the Diagonal edge is drawn as a
							// horizontal divider at this fragment's first line. The side borders
							// are drawn down to the divider with joints, then edgeTop moves to
							// lineTop so the next side segments start below it.
							if (borders.HasDiagonal)
							{
								float dividerWidth = borders.Diagonal.Length;
								borders.Diagonal.DrawHorizontalEnd(graphics, lineTop - dividerWidth * 0.5f, left, right);
								if (borders.HasLeft)
								{
									float leftWidth = borders.Left.Length;
									borders.Left.DrawVerticalEnd(graphics, left - leftWidth * 0.5f, edgeTop, lineTop - dividerWidth);
									BorderEdge.DrawTopJoint(graphics, borders.Diagonal, borders.Left, borders.Left, left - leftWidth, lineTop - dividerWidth, left, lineTop);
								}
								if (borders.HasRight)
								{
									float rightWidth = borders.Right.Length;
									borders.Right.DrawVerticalEnd(graphics, right + rightWidth * 0.5f, edgeTop, lineTop - dividerWidth);
									BorderEdge.DrawBottomJoint(graphics, borders.Diagonal, borders.Right, borders.Right, right, lineTop - dividerWidth, right + rightWidth, lineTop);
								}
								edgeTop = lineTop;
							}
						}
						TextLine lastLine = lines[lines.Count - 1];
						// Paragraph spacing is removed from the bottom unless the fragment is both
						// IsLastInLine and hidden. For example, P0Y 100, Position 20, Height 12,
						// line Spacing 6 and ParagraphSpacing 6 give bottom = 132.
						float spacing = 0f;
						if (lastLine.LastLineInParagraph && (!fragment.IsLastInLine || !fragment.IsHidden))
						{
							spacing = fragment.TextLayout.ParagraphSpacing;
						}
						bottom = rect.P0Y + (lastLine.Position + lastLine.Height + lastLine.Spacing) - spacing;
						// A fragment whose IsHidden is false closes the run. With a bottom border,
						// bottom first grows by its padding, then the bottom, sides and corners
						// are drawn. Without one, only the side borders run from edgeTop to
						// bottom, offset by half their width.
						if (!fragment.IsHidden)
						{
							inGroup = false;
							fillOpen = false;
							if (borders.HasBottom)
							{
								float bottomWidth = borders.Bottom.Length;
								bottom += borders.Bottom.Padding;
								borders.Bottom.DrawHorizontalEnd(graphics, bottom + bottomWidth * 0.5f, left, right);
								if (borders.HasLeft)
								{
									float leftWidth = borders.Left.Length;
									borders.Left.DrawVerticalEnd(graphics, left - leftWidth * 0.5f, edgeTop, bottom);
									BorderEdge.DrawBottomLeftCorner(graphics, borders.Bottom, borders.Left, left - leftWidth, bottom, left, bottom + bottomWidth);
								}
								if (borders.HasRight)
								{
									float rightWidth = borders.Right.Length;
									borders.Right.DrawVerticalEnd(graphics, right + rightWidth * 0.5f, edgeTop, bottom);
									BorderEdge.DrawBottomRightCorner(graphics, borders.Bottom, borders.Right, right, bottom, right + rightWidth, bottom + bottomWidth);
								}
							}
							else
							{
								if (borders.HasLeft)
								{
									borders.Left.DrawVerticalEnd(graphics, left - borders.Left.HalfLength, edgeTop, bottom);
								}
								if (borders.HasRight)
								{
									borders.Right.DrawVerticalEnd(graphics, right + borders.Right.HalfLength, edgeTop, bottom);
								}
							}
						}
						// A break fragment without a divider defers the fill, so one rectangle
						// covers several fragments. Otherwise the fill from fillTop to bottom
						// across left..right is painted now, after the borders of this fragment.
						if (!fragment.IsBreak || borders.HasDiagonal)
						{
							fillOpen = false;
							RectangleF fillRect = new RectangleF(left, fillTop, right - left, bottom - fillTop);
							fragment.Line.FillPattern(graphics, fillRect);
						}
					}
				}
				break;
			}
			// Axes swap here. top and bottom are y values measured upward from P0Y, and lines
			// advance along +x. The Left border runs along bottom and the Right border along top.
			case TextDirection.d:
			{
				for (int index = 0; index < list.Count; index++)
				{
					BlockElement block = list[index];
					TextFragment fragment = block as TextFragment;
					if (fragment != null && block.Rect != null)
					{
						if (fragment.IsHidden && index < count)
						{
							TextFragment next = list[index + 1] as TextFragment;
							if (next != null)
							{
								LayoutRect nextRect = next.Rect;
								if (nextRect == null || !nextRect.HasArea || next.TextLayout.Lines.Count == 0)
								{
									fragment.IsHidden = false;
									fragment.IsBreak = false;
								}
							}
						}
						TextLayout layout = fragment.TextLayout;
						IReadOnlyList<TextLine> lines = fragment.TextLayout.Lines;
						LayoutRect rect = block.Rect;
						if (lines.Count <= 0 || !rect.HasArea)
						{
							continue;
						}
						CellBorders borders = fragment.LayoutInfo;
						if (!inGroup)
						{
							fillOpen = true;
							inGroup = true;
							// For example, P0Y 400, MaxWidth 300, MarginRight 10 and RightInset 4
							// give top = 106; MarginLeft 10 and LeftInset 4 give bottom = 394.
							top = rect.P0Y - layout.MaxWidth.Value + layout.MarginRight - borders.RightInset;
							bottom = rect.P0Y - layout.MarginLeft + borders.LeftInset;
							edgeLeft = rect.P0X + lines[0].Position - borders.TopInset;
							fillLeft = edgeLeft;
							if (borders.HasTop)
							{
								float topWidth = borders.Top.Length;
								// The run's opening edge is a vertical line centred half its width
								// left of edgeLeft.
								borders.Top.DrawVerticalEnd(graphics, edgeLeft - topWidth * 0.5f, top, bottom);
								if (borders.HasLeft)
								{
									BorderEdge.DrawBottomLeftCorner(graphics, borders.Left, borders.Top, edgeLeft - topWidth, bottom, edgeLeft, bottom + borders.Left.Length);
								}
								if (borders.HasRight)
								{
									BorderEdge.DrawTopLeftCorner(graphics, borders.Right, borders.Top, edgeLeft - topWidth, top - borders.Right.Length, edgeLeft, top);
								}
							}
						}
						else
						{
							float lineLeft = rect.P0X + lines[0].Position;
							if (!fillOpen)
							{
								fillOpen = true;
								fillLeft = lineLeft;
							}
							// The divider is vertical at lineLeft. The Left and Right borders run
							// horizontally from edgeLeft up to it, and edgeLeft then moves to
							// lineLeft.
							if (borders.HasDiagonal)
							{
								float dividerWidth = borders.Diagonal.Length;
								borders.Diagonal.DrawVerticalEnd(graphics, lineLeft - dividerWidth * 0.5f, top, bottom);
								if (borders.HasLeft)
								{
									float leftWidth = borders.Left.Length;
									borders.Left.DrawHorizontalEnd(graphics, bottom + leftWidth * 0.5f, edgeLeft, lineLeft - dividerWidth);
									BorderEdge.DrawRightJoint(graphics, borders.Left, borders.Left, borders.Diagonal, lineLeft - dividerWidth, bottom, lineLeft, bottom + leftWidth);
								}
								if (borders.HasRight)
								{
									float rightWidth = borders.Right.Length;
									borders.Right.DrawHorizontalEnd(graphics, top - rightWidth * 0.5f, edgeLeft, lineLeft - dividerWidth);
									BorderEdge.DrawLeftJoint(graphics, borders.Right, borders.Right, borders.Diagonal, lineLeft - dividerWidth, top - rightWidth, lineLeft, top);
								}
								edgeLeft = lineLeft;
							}
						}
						TextLine lastLine = lines[lines.Count - 1];
						float spacing = 0f;
						if (lastLine.LastLineInParagraph && (!fragment.IsLastInLine || !fragment.IsHidden))
						{
							spacing = fragment.TextLayout.ParagraphSpacing;
						}
						// right is the x where the last line ends, less paragraph spacing under
						// the same rule as the a branch.
						right = rect.P0X + (lastLine.Position + lastLine.Height + lastLine.Spacing) - spacing;
						if (!fragment.IsHidden)
						{
							inGroup = false;
							fillOpen = false;
							if (borders.HasBottom)
							{
								float bottomWidth = borders.Bottom.Length;
								right += borders.Bottom.Padding;
								borders.Bottom.DrawVerticalEnd(graphics, right + bottomWidth * 0.5f, top, bottom);
								if (borders.HasLeft)
								{
									float leftWidth = borders.Left.Length;
									borders.Left.DrawHorizontalEnd(graphics, bottom + leftWidth * 0.5f, edgeLeft, right);
									BorderEdge.DrawBottomRightCorner(graphics, borders.Left, borders.Bottom, right, bottom, right + bottomWidth, bottom + leftWidth);
								}
								if (borders.HasRight)
								{
									float rightWidth = borders.Right.Length;
									borders.Right.DrawHorizontalEnd(graphics, top - rightWidth * 0.5f, edgeLeft, right);
									BorderEdge.DrawTopRightCorner(graphics, borders.Right, borders.Bottom, right, top - rightWidth, right + bottomWidth, top);
								}
							}
							else
							{
								if (borders.HasLeft)
								{
									borders.Left.DrawHorizontalEnd(graphics, bottom + borders.Left.HalfLength, edgeLeft, right);
								}
								if (borders.HasRight)
								{
									borders.Right.DrawHorizontalEnd(graphics, top - borders.Right.HalfLength, edgeLeft, right);
								}
							}
						}
						if (!fragment.IsBreak || borders.HasDiagonal)
						{
							fillOpen = false;
							// The fill spans fillLeft..right along x and the full top..bottom
							// height.
							RectangleF fillRect = new RectangleF(fillLeft, top, right - fillLeft, bottom - top);
							fragment.Line.FillPattern(graphics, fillRect);
						}
					}
				}
				break;
			}
			// Lines advance toward smaller x. edgeLeft lies right of the text and the box extends
			// leftward from it, while top and bottom are P0Y plus the margins and insets.
			case TextDirection.c:
			{
				for (int index = 0; index < list.Count; index++)
				{
					BlockElement block = list[index];
					TextFragment fragment = block as TextFragment;
					if (fragment != null && block.Rect != null)
					{
						if (fragment.IsHidden && index < count)
						{
							TextFragment next = list[index + 1] as TextFragment;
							if (next != null)
							{
								LayoutRect nextRect = next.Rect;
								if (nextRect == null || !nextRect.HasArea || next.TextLayout.Lines.Count == 0)
								{
									fragment.IsHidden = false;
									fragment.IsBreak = false;
								}
							}
						}
						TextLayout layout = fragment.TextLayout;
						IReadOnlyList<TextLine> lines = fragment.TextLayout.Lines;
						LayoutRect rect = block.Rect;
						if (lines.Count <= 0 || !rect.HasArea)
						{
							continue;
						}
						CellBorders borders = fragment.LayoutInfo;
						if (!inGroup)
						{
							fillOpen = true;
							inGroup = true;
							top = rect.P0Y + layout.MarginLeft - borders.LeftInset;
							bottom = rect.P0Y + layout.MaxWidth.Value - layout.MarginRight + borders.RightInset;
							// The top inset is added because the box's opening edge is on its
							// right side.
							edgeLeft = rect.P0X - lines[0].Position + borders.TopInset;
							fillLeft = edgeLeft;
							if (borders.HasTop)
							{
								float topWidth = borders.Top.Length;
								// The opening edge is centred half its width right of edgeLeft,
								// outside the box.
								borders.Top.DrawVerticalEnd(graphics, edgeLeft + topWidth * 0.5f, top, bottom);
								if (borders.HasLeft)
								{
									BorderEdge.DrawTopRightCorner(graphics, borders.Left, borders.Top, edgeLeft, top - borders.Left.Length, edgeLeft + topWidth, top);
								}
								if (borders.HasRight)
								{
									BorderEdge.DrawBottomRightCorner(graphics, borders.Right, borders.Top, edgeLeft, bottom, edgeLeft + topWidth, bottom + borders.Right.Length);
								}
							}
						}
						else
						{
							float lineLeft = rect.P0X - lines[0].Position;
							if (!fillOpen)
							{
								fillOpen = true;
								fillLeft = lineLeft;
							}
							if (borders.HasDiagonal)
							{
								float dividerWidth = borders.Diagonal.Length;
								borders.Diagonal.DrawVerticalEnd(graphics, lineLeft + dividerWidth * 0.5f, top, bottom);
								if (borders.HasLeft)
								{
									float leftWidth = borders.Left.Length;
									borders.Left.DrawHorizontalEnd(graphics, top - leftWidth * 0.5f, lineLeft + dividerWidth, edgeLeft);
									BorderEdge.DrawLeftJoint(graphics, borders.Left, borders.Left, borders.Diagonal, lineLeft, top - leftWidth, lineLeft + dividerWidth, top);
								}
								if (borders.HasRight)
								{
									float rightWidth = borders.Right.Length;
									borders.Right.DrawHorizontalEnd(graphics, bottom + rightWidth * 0.5f, lineLeft + dividerWidth, edgeLeft);
									BorderEdge.DrawRightJoint(graphics, borders.Right, borders.Right, borders.Diagonal, lineLeft, bottom, lineLeft + dividerWidth, bottom + rightWidth);
								}
								edgeLeft = lineLeft;
							}
						}
						TextLine lastLine = lines[lines.Count - 1];
						float spacing = 0f;
						if (lastLine.LastLineInParagraph && (!fragment.IsLastInLine || !fragment.IsHidden))
						{
							spacing = fragment.TextLayout.ParagraphSpacing;
						}
						// For example, P0X 500, Position 20, Height 12, line Spacing 6 and
						// ParagraphSpacing 6 give right = 500 - 38 + 6 = 468.
						right = rect.P0X - (lastLine.Position + lastLine.Height + lastLine.Spacing) + spacing;
						if (!fragment.IsHidden)
						{
							inGroup = false;
							fillOpen = false;
							if (borders.HasBottom)
							{
								float bottomWidth = borders.Bottom.Length;
								// Padding moves the closing edge further left, and the stroke is
								// centred half its width beyond it.
								right -= borders.Bottom.Padding;
								borders.Bottom.DrawVerticalEnd(graphics, right - bottomWidth * 0.5f, top, bottom);
								if (borders.HasLeft)
								{
									float leftWidth = borders.Left.Length;
									borders.Left.DrawHorizontalEnd(graphics, top - leftWidth * 0.5f, right, edgeLeft);
									BorderEdge.DrawTopLeftCorner(graphics, borders.Left, borders.Bottom, right - bottomWidth, top - leftWidth, right, top);
								}
								if (borders.HasRight)
								{
									float rightWidth = borders.Right.Length;
									borders.Right.DrawHorizontalEnd(graphics, bottom + rightWidth * 0.5f, right, edgeLeft);
									BorderEdge.DrawBottomLeftCorner(graphics, borders.Right, borders.Bottom, right - bottomWidth, bottom, right, bottom + rightWidth);
								}
							}
							else
							{
								if (borders.HasLeft)
								{
									borders.Left.DrawHorizontalEnd(graphics, top - borders.Left.HalfLength, right, edgeLeft);
								}
								if (borders.HasRight)
								{
									borders.Right.DrawHorizontalEnd(graphics, bottom + borders.Right.HalfLength, right, edgeLeft);
								}
							}
						}
						if (!fragment.IsBreak || borders.HasDiagonal)
						{
							fillOpen = false;
							// The rectangle starts at right and is fillLeft - right wide. In this
							// branch right lies left of fillLeft, so the width is positive: with
							// fillLeft 496 and right 468 it is 28.
							RectangleF fillRect = new RectangleF(right, top, fillLeft - right, bottom - top);
							fragment.Line.FillPattern(graphics, fillRect);
						}
					}
				}
				break;
			}
			// top and bottom come from MarginTop, MaxHeight and MarginBottom instead of the width
			// margins. Line positions are added to P0X, while borders, corners and the fill
			// rectangle use the same formulas as the c branch.
			case TextDirection.e:
			{
				for (int index = 0; index < list.Count; index++)
				{
					BlockElement block = list[index];
					TextFragment fragment = block as TextFragment;
					if (fragment != null && block.Rect != null)
					{
						if (fragment.IsHidden && index < count)
						{
							TextFragment next = list[index + 1] as TextFragment;
							if (next != null)
							{
								LayoutRect nextRect = next.Rect;
								if (nextRect == null || !nextRect.HasArea || next.TextLayout.Lines.Count == 0)
								{
									fragment.IsHidden = false;
									fragment.IsBreak = false;
								}
							}
						}
						TextLayout layout = fragment.TextLayout;
						IReadOnlyList<TextLine> lines = fragment.TextLayout.Lines;
						LayoutRect rect = block.Rect;
						if (lines.Count <= 0 || !rect.HasArea)
						{
							continue;
						}
						CellBorders borders = fragment.LayoutInfo;
						if (!inGroup)
						{
							fillOpen = true;
							inGroup = true;
							top = rect.P0Y + layout.MarginTop - borders.LeftInset;
							// For example, P0Y 0, MaxHeight 500, MarginBottom 20 and RightInset 5
							// give bottom = 485.
							bottom = rect.P0Y + layout.MaxHeight.Value - layout.MarginBottom + borders.RightInset;
							edgeLeft = rect.P0X + lines[0].Position + borders.TopInset;
							fillLeft = edgeLeft;
							if (borders.HasTop)
							{
								float topWidth = borders.Top.Length;
								borders.Top.DrawVerticalEnd(graphics, edgeLeft + topWidth * 0.5f, top, bottom);
								if (borders.HasLeft)
								{
									BorderEdge.DrawTopRightCorner(graphics, borders.Left, borders.Top, edgeLeft, top - borders.Left.Length, edgeLeft + topWidth, top);
								}
								if (borders.HasRight)
								{
									BorderEdge.DrawBottomRightCorner(graphics, borders.Right, borders.Top, edgeLeft, bottom, edgeLeft + topWidth, bottom + borders.Right.Length);
								}
							}
						}
						else
						{
							float lineLeft = rect.P0X + lines[0].Position;
							if (!fillOpen)
							{
								fillOpen = true;
								fillLeft = lineLeft;
							}
							if (borders.HasDiagonal)
							{
								float dividerWidth = borders.Diagonal.Length;
								borders.Diagonal.DrawVerticalEnd(graphics, lineLeft + dividerWidth * 0.5f, top, bottom);
								if (borders.HasLeft)
								{
									float leftWidth = borders.Left.Length;
									borders.Left.DrawHorizontalEnd(graphics, top - leftWidth * 0.5f, lineLeft + dividerWidth, edgeLeft);
									BorderEdge.DrawLeftJoint(graphics, borders.Left, borders.Left, borders.Diagonal, lineLeft, top - leftWidth, lineLeft + dividerWidth, top);
								}
								if (borders.HasRight)
								{
									float rightWidth = borders.Right.Length;
									borders.Right.DrawHorizontalEnd(graphics, bottom + rightWidth * 0.5f, lineLeft + dividerWidth, edgeLeft);
									BorderEdge.DrawRightJoint(graphics, borders.Right, borders.Right, borders.Diagonal, lineLeft, bottom, lineLeft + dividerWidth, bottom + rightWidth);
								}
								edgeLeft = lineLeft;
							}
						}
						TextLine lastLine = lines[lines.Count - 1];
						float spacing = 0f;
						if (lastLine.LastLineInParagraph && (!fragment.IsLastInLine || !fragment.IsHidden))
						{
							spacing = fragment.TextLayout.ParagraphSpacing;
						}
						// Unlike the c branch, the line extent is added to P0X and paragraph
						// spacing is then added, not subtracted.
						right = rect.P0X + (lastLine.Position + lastLine.Height + lastLine.Spacing) + spacing;
						if (!fragment.IsHidden)
						{
							inGroup = false;
							fillOpen = false;
							if (borders.HasBottom)
							{
								float bottomWidth = borders.Bottom.Length;
								right -= borders.Bottom.Padding;
								borders.Bottom.DrawVerticalEnd(graphics, right - bottomWidth * 0.5f, top, bottom);
								if (borders.HasLeft)
								{
									float leftWidth = borders.Left.Length;
									borders.Left.DrawHorizontalEnd(graphics, top - leftWidth * 0.5f, right, edgeLeft);
									BorderEdge.DrawTopLeftCorner(graphics, borders.Left, borders.Bottom, right - bottomWidth, top - leftWidth, right, top);
								}
								if (borders.HasRight)
								{
									float rightWidth = borders.Right.Length;
									borders.Right.DrawHorizontalEnd(graphics, bottom + rightWidth * 0.5f, right, edgeLeft);
									BorderEdge.DrawBottomLeftCorner(graphics, borders.Right, borders.Bottom, right - bottomWidth, bottom, right, bottom + rightWidth);
								}
							}
							else
							{
								if (borders.HasLeft)
								{
									borders.Left.DrawHorizontalEnd(graphics, top - borders.Left.HalfLength, right, edgeLeft);
								}
								if (borders.HasRight)
								{
									borders.Right.DrawHorizontalEnd(graphics, bottom + borders.Right.HalfLength, right, edgeLeft);
								}
							}
						}
						if (!fragment.IsBreak || borders.HasDiagonal)
						{
							fillOpen = false;
							RectangleF fillRect = new RectangleF(right, top, fillLeft - right, bottom - top);
							fragment.Line.FillPattern(graphics, fillRect);
						}
					}
				}
				break;
			}
			// left and right come from MarginTop, MaxHeight and MarginBottom along x. Line
			// positions are subtracted from P0Y, while borders, dividers and fills follow the a
			// branch.
			case TextDirection.b:
			{
				for (int index = 0; index < list.Count; index++)
				{
					BlockElement block = list[index];
					TextFragment fragment = block as TextFragment;
					if (fragment != null && block.Rect != null)
					{
						if (fragment.IsHidden && index < count)
						{
							TextFragment next = list[index + 1] as TextFragment;
							if (next != null)
							{
								LayoutRect nextRect = next.Rect;
								if (nextRect == null || !nextRect.HasArea || next.TextLayout.Lines.Count == 0)
								{
									fragment.IsHidden = false;
									fragment.IsBreak = false;
								}
							}
						}
						TextLayout layout = fragment.TextLayout;
						IReadOnlyList<TextLine> lines = fragment.TextLayout.Lines;
						LayoutRect rect = block.Rect;
						if (lines.Count <= 0 || !rect.HasArea)
						{
							continue;
						}
						CellBorders borders = fragment.LayoutInfo;
						if (!inGroup)
						{
							fillOpen = true;
							inGroup = true;
							left = rect.P0X + layout.MarginTop - borders.LeftInset;
							right = rect.P0X + layout.MaxHeight.Value - layout.MarginBottom + borders.RightInset;
							// edgeTop is P0Y minus the first line's position minus the top inset.
							edgeTop = rect.P0Y - lines[0].Position - borders.TopInset;
							fillTop = edgeTop;
							if (borders.HasTop)
							{
								float topWidth = borders.Top.Length;
								borders.Top.DrawHorizontalEnd(graphics, edgeTop - topWidth * 0.5f, left, right);
								if (borders.HasLeft)
								{
									BorderEdge.DrawTopLeftCorner(graphics, borders.Top, borders.Left, left - borders.Left.Length, edgeTop - topWidth, left, edgeTop);
								}
								if (borders.HasRight)
								{
									BorderEdge.DrawTopRightCorner(graphics, borders.Top, borders.Right, right, edgeTop - topWidth, right + borders.Right.Length, edgeTop);
								}
							}
						}
						else
						{
							float lineTop = rect.P0Y - lines[0].Position;
							if (!fillOpen)
							{
								fillOpen = true;
								fillTop = lineTop;
							}
							if (borders.HasDiagonal)
							{
								float dividerWidth = borders.Diagonal.Length;
								borders.Diagonal.DrawHorizontalEnd(graphics, lineTop - dividerWidth * 0.5f, left, right);
								if (borders.HasLeft)
								{
									float leftWidth = borders.Left.Length;
									borders.Left.DrawVerticalEnd(graphics, left - leftWidth * 0.5f, edgeTop, lineTop - dividerWidth);
									BorderEdge.DrawTopJoint(graphics, borders.Diagonal, borders.Left, borders.Left, left - leftWidth, lineTop - dividerWidth, left, lineTop);
								}
								if (borders.HasRight)
								{
									float rightWidth = borders.Right.Length;
									borders.Right.DrawVerticalEnd(graphics, right + rightWidth * 0.5f, edgeTop, lineTop - dividerWidth);
									BorderEdge.DrawBottomJoint(graphics, borders.Diagonal, borders.Right, borders.Right, right, lineTop - dividerWidth, right + rightWidth, lineTop);
								}
								edgeTop = lineTop;
							}
						}
						TextLine lastLine = lines[lines.Count - 1];
						float spacing = 0f;
						if (lastLine.LastLineInParagraph && (!fragment.IsLastInLine || !fragment.IsHidden))
						{
							spacing = fragment.TextLayout.ParagraphSpacing;
						}
						// The line extent and paragraph spacing are both subtracted from P0Y here.
						bottom = rect.P0Y - (lastLine.Position + lastLine.Height + lastLine.Spacing) - spacing;
						if (!fragment.IsHidden)
						{
							inGroup = false;
							fillOpen = false;
							if (borders.HasBottom)
							{
								float bottomWidth = borders.Bottom.Length;
								bottom += borders.Bottom.Padding;
								borders.Bottom.DrawHorizontalEnd(graphics, bottom + bottomWidth * 0.5f, left, right);
								if (borders.HasLeft)
								{
									float leftWidth = borders.Left.Length;
									borders.Left.DrawVerticalEnd(graphics, left - leftWidth * 0.5f, edgeTop, bottom);
									BorderEdge.DrawBottomLeftCorner(graphics, borders.Bottom, borders.Left, left - leftWidth, bottom, left, bottom + bottomWidth);
								}
								if (borders.HasRight)
								{
									float rightWidth = borders.Right.Length;
									borders.Right.DrawVerticalEnd(graphics, right + rightWidth * 0.5f, edgeTop, bottom);
									BorderEdge.DrawBottomRightCorner(graphics, borders.Bottom, borders.Right, right, bottom, right + rightWidth, bottom + bottomWidth);
								}
							}
							else
							{
								if (borders.HasLeft)
								{
									borders.Left.DrawVerticalEnd(graphics, left - borders.Left.HalfLength, edgeTop, bottom);
								}
								if (borders.HasRight)
								{
									borders.Right.DrawVerticalEnd(graphics, right + borders.Right.HalfLength, edgeTop, bottom);
								}
							}
						}
						if (!fragment.IsBreak || borders.HasDiagonal)
						{
							fillOpen = false;
							RectangleF fillRect = new RectangleF(left, fillTop, right - left, bottom - fillTop);
							fragment.Line.FillPattern(graphics, fillRect);
						}
					}
				}
				break;
			}
			}
			// Runs after every border and fill so non-fragment blocks paint over them.
			// TextFragments get nothing further from Paint.
			for (int index = 0; index < list.Count; index++)
			{
				BlockElement block = list[index];
				if (!(block is TextFragment) && block.IsVisible)
				{
					block.Paint(graphics);
				}
			}
		}

		/// <summary>
		/// Unlike Paint, every visible block is drawn here, TextFragments included, in list order.
		/// </summary>
		internal override void Draw(GcGraphics graphics)
		{
			if (!base.IsVisible)
			{
				return;
			}
			List<BlockElement> list = blocks;
			for (int i = 0; i < list.Count; i++)
			{
				BlockElement blockElement = list[i];
				if (blockElement.IsVisible)
				{
					blockElement.Draw(graphics);
				}
			}
		}
	}
}
