/*
 * Lays out paragraph text and tables in page columns, then moves the placed blocks to honour the
 * column's vertical alignment. SetRestMargins turns the spare column rectangle, the start/end
 * offsets and the paragraph indents into Rest margins on a TextSplitOptions, and CopyLayoutResult
 * copies those onto a TextLayout before laying it out. CreateTextFragment wraps a finished layout
 * in a TextFragment, places it after the cursor's pending rectangle, builds fragments for its
 * inline and anchored shapes, and makes it the cursor's new pending block. ArrangeBlocks and
 * ResetLastFragmentFlags shift column blocks for center, bottom or justify alignment, and
 * TryLayoutItems measures a list of items against a column.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using GrapeCity.Documents.Layout;
using GrapeCity.Documents.Word;
using GrapeCity.Documents.Word.Layout;
using GrapeCity.Documents.Text;

namespace GrapeCity.Documents.Fields
{
	/// <summary>
	/// 用于文字排版。
	/// </summary>
	internal partial class FlowLayouter
	{
		/// <summary>
		/// Fills the Rest* fields of options with the page size and the distance from each page
		/// edge to the spare column, widened by start/end and the paragraph indents. For example,
		/// page width 600, column right edge 550 and end 10 give RestMarginRight = 600 - 550 + 10 =
		/// 60, before the right indent is added.
		/// </summary>
		static void SetRestMargins(
			TextSplitOptions options, TextLayout layout, ColumnCursor state,
			Page page, Indentation indentation, float start, float end, bool reverse)
		{
			// The spare column's rectangle is the area the rest of the paragraph may use; every
			// margin below is measured from it.
			LayoutRect margin = state.SpareColumn.Rect;
			float left = indentation.LeftIndent;
			// A character-unit indent is used only when the absolute indent is exactly zero. It is
			// converted to a width from the first format's average character width, scaled by
			// format.w. An empty layout keeps the indent at 0.
			if (left == 0f && indentation.CharacterUnitLeftIndent != 0f)
			{
				int count = layout.CodePointCount;
				if (count > 0)
				{
					TextFormat format = layout.Formats[0];
					left = indentation.CharacterUnitLeftIndent * format.Font.AvgCharWidth * format.w;
				}
			}
			float right = indentation.RightIndent;
			if (right == 0f && indentation.CharacterUnitRightIndent != 0f)
			{
				int count = layout.CodePointCount;
				if (count > 0)
				{
					TextFormat format = layout.Formats[0];
					right = indentation.CharacterUnitRightIndent * format.Font.AvgCharWidth * format.w;
				}
			}
			// In horizontal text, start and end widen the left and right margins. In vertical text
			// they widen the top and bottom margins.
			if (!state.IsVertical)
			{
				options.RestMaxWidth = page.Width;
				options.RestMaxHeight = page.Height;
				options.RestMarginLeft = margin.P0X + start;
				options.RestMarginRight = page.Width - margin.P1X + end;
				options.RestMarginTop = margin.P0Y;
				options.RestMarginBottom = page.Height - margin.P2Y;
				// When reverse is set, the paragraph's left indent goes on the right margin and
				// its right indent goes on the left.
				if (reverse)
				{
					options.RestMarginLeft += right;
					options.RestMarginRight += left;
				}
				else
				{
					options.RestMarginLeft += left;
					options.RestMarginRight += right;
				}
			}
			else
			{
				if (!state.IsReversed)
				{
					options.RestMaxWidth = page.Width;
					options.RestMaxHeight = page.Height;
					options.RestMarginLeft = margin.P0X;
					options.RestMarginRight = page.Width - margin.P1X;
					options.RestMarginTop = margin.P0Y + start;
					options.RestMarginBottom = page.Height - margin.P2Y + end;
				}
				else
				{
					// For reversed vertical text the page axes are swapped: max width and height
					// trade places, and the left/right margins come from the column's Y edges
					// while top/bottom come from its X edges.
					options.RestMaxWidth = page.Height;
					options.RestMaxHeight = page.Width;
					options.RestMarginLeft = page.Height - margin.P0Y;
					options.RestMarginRight = margin.P1Y;
					options.RestMarginTop = margin.P0X + start;
					options.RestMarginBottom = page.Width - margin.P2X + end;
				}
				// In vertical text the indents go on the top and bottom margins, and reverse swaps
				// them the same way as in horizontal text.
				if (reverse)
				{
					options.RestMarginTop += right;
					options.RestMarginBottom += left;
				}
				else
				{
					options.RestMarginTop += left;
					options.RestMarginBottom += right;
				}
			}
		}
		/// <summary>
		/// Reads the Rest* values that SetRestMargins writes into options. The anchored objects are
		/// positioned on the spare page first, so their rectangles are in place as ObjectRects
		/// before PerformLayout runs with those margins.
		/// </summary>
		static void CopyLayoutResult(TextLayout layout, ColumnCursor cursor, TextSplitOptions options, ParagraphItem item)
		{
			PositionAnchoredObjects(item, cursor.SparePage, cursor.IsVertical, cursor.IsReversed, 0f, 0f);
			layout.ObjectRects = cursor.SparePage.GetAllRects(item);
			layout.MaxWidth = options.RestMaxWidth;
			layout.MaxHeight = options.RestMaxHeight;
			layout.MarginLeft = options.RestMarginLeft;
			layout.MarginRight = options.RestMarginRight;
			layout.MarginTop = options.RestMarginTop;
			layout.MarginBottom = options.RestMarginBottom;
			layout.PerformLayout(false);
		}
		/// <summary>
		/// Makes a TextFragment from a laid-out paragraph and places it in the current column,
		/// after the cursor's pending rectangle when there is one. It then builds fragments for the
		/// paragraph's shapes, relays out the page, and records the fragment as the cursor's new
		/// pending block.
		/// </summary>
		TextFragment CreateTextFragment(ColumnCursor cursor, TextLayout layout, ParagraphItem item)
		{
			Page page = cursor.CurrentPage.LayoutPage;
			RectangleF excludee = layout.ContentRectangle;
			PageColumn column = cursor.CurrentColumn;
			LayoutRect margin = column.Rect;
			LayoutRect spaceBefore = cursor.PendingRect;
			TextFragment last = cursor.PendingFragment;
			// y1 is the gap after the previous block. It comes from the pending fragment (its c
			// value when h is set, otherwise e plus this item's SpacingBottom). With no pending
			// fragment but a pending rectangle, it is just SpacingBottom; with neither, it is 0.
			float y1 = 0;
			if (last != null)
			{
				if (last.h)
					y1 = last.c;
				else
					y1 = last.e + item.SpacingBottom;
			}
			else
			{
				if (spaceBefore != null)
					y1 = item.SpacingBottom;
			}
			TextFragment fragment = new TextFragment(layout, item);
			LayoutRect rect = fragment.dl(page);
			item.OwnerPage = page;
			if (!cursor.IsVertical)
			{
				// The item position is the negative of the column origin. Applying it to the
				// layout and to the content rectangle moves both from page coordinates to
				// coordinates relative to the fragment.
				item.PositionX = -margin.P0X;
				item.PositionY = -(spaceBefore != null ? spaceBefore.P2Y + y1 : margin.P0Y);
				layout.ApplyOffset(item.PositionX, item.PositionY);
				excludee.Offset(item.PositionX, item.PositionY);
				rect.SetWidth(margin.Width);
				// After the offset, excludee.Bottom is the content height measured from the
				// fragment's top, so it becomes the fragment's height. The width is always the
				// full column width.
				rect.SetHeight(excludee.Bottom);
				rect.SetLeft(margin, AnchorParam.Left, 0f);
				if (spaceBefore != null)
					rect.SetTop(spaceBefore, AnchorParam.Bottom, y1);
				else
					rect.SetTop(margin, AnchorParam.Top, 0f);
			}
			else
			{
				// Vertical text runs from right to left, so the fragment's width comes from the
				// content extent. Its right edge sits a gap of y1 to the left of the pending
				// rectangle, hence the negated offset.
				item.PositionX = -excludee.X;
				item.PositionY = -(!cursor.IsReversed ? margin.P0Y : margin.P0X);
				layout.ApplyOffset(item.PositionX, item.PositionY);
				excludee.Offset(item.PositionX, item.PositionY);
				rect.SetWidth(excludee.Right);
				rect.SetHeight(margin.Height);
				rect.SetTop(margin, AnchorParam.Top, 0f);
				if (spaceBefore != null)
					rect.SetRight(spaceBefore, AnchorParam.Left, -y1);
				else
					rect.SetRight(margin, AnchorParam.Right, 0f);
                rect.SetAngle(column.Rect, 0);
            }
			var inlineShapes = layout.InlineObjects;
			int inlineShapCount = inlineShapes.Count;
			if (inlineShapCount > 0)
			{
				// Builds a fragment for each inline object that has both an ObjectRect and a
				// shared object. Group, picture and shape kinds are handled; other kinds are
				// skipped.
				List<ObjectFragment> objects = fragment.a(inlineShapCount);
				for (int i = 0; i < inlineShapCount; i++)
				{
					InlineObject inline = inlineShapes[i];
					SharedObject obj = (SharedObject)inline.Object;
					ObjectRect objectRect = inline.ObjectRect;
					if (objectRect != null && obj != null)
					{
						ObjectFragment f = null;
						switch (obj.hn_)
						{
							case ShapeKind.Group:
								f = new GroupShapeFragment((SharedGroupShape)obj);
								break;
							case ShapeKind.Picture:
								f = new PictureFragment((SharedPicture)obj);
								break;
							case ShapeKind.Shape:
								f = new ShapeFragment((SharedShape)obj);
								break;
							default:
								break;
						}
						if (f != null)
						{
                            LayoutRect r = f.dl(page);
							// Inline object rects are relative to the fragment rect. In reversed
							// text, width and height are swapped and the bottom edge is tied to
							// the fragment's left side, so the X offset is negated.
							if (!cursor.IsReversed)
							{
								r.SetWidth(objectRect.Width);
								r.SetHeight(objectRect.Height);
								r.SetLeft(rect, AnchorParam.Left, objectRect.Left);
								r.SetTop(rect, AnchorParam.Top, objectRect.Top);
							}
							else
							{
								r.SetWidth(objectRect.Height);
								r.SetHeight(objectRect.Width);
								r.SetBottom(rect, AnchorParam.Left, -objectRect.Left);
								r.SetLeft(rect, AnchorParam.Top, objectRect.Top);
							}
							objects.Add(f);
							f.BuildChildren(this);
						}
					}
				}
			}
			// Anchored objects follow the same kind switch, but obj is not null-checked here, only
			// ContentObjectRect.
			var anchoredShapes = layout.AnchoredObjects;
			int anchoredShapesCount = anchoredShapes.Count;
			if (anchoredShapesCount > 0)
			{
				List<ObjectFragment> objects = fragment.b(anchoredShapesCount);
				for (int i = 0; i < anchoredShapesCount; i++)
				{
					AnchoredObject anchored = anchoredShapes[i];
                    ObjectRect objectRect = anchored.ContentObjectRect;
                    if (objectRect != null)
					{
						ObjectFragment f = null;
						SharedObject obj = (SharedObject)anchored.Object;
						switch (obj.hn_)
						{
							case ShapeKind.Group:
								f = new GroupShapeFragment((SharedGroupShape)obj);
								break;
							case ShapeKind.Picture:
								f = new PictureFragment((SharedPicture)obj);
								break;
							case ShapeKind.Shape:
								f = new ShapeFragment((SharedShape)obj);
								break;
							default:
								break;
						}
						if (f != null)
						{
                            LayoutRect r = f.dl(page);
                            if (!cursor.IsReversed)
							{
								r.SetWidth(objectRect.Width);
								r.SetHeight(objectRect.Height);
								// Positions whose integer value is below 20 are offset from this
								// fragment's rect. Any other position is set against a null anchor
								// with the same offset.
								if ((int)anchored.HorizontalPosition < 20)
								{
									r.SetLeft(rect, AnchorParam.Left, objectRect.Left);
								}
								else
								{
									r.SetLeft(null, AnchorParam.Left, objectRect.Left);
								}
								if ((int)anchored.VerticalPosition < 20)
								{
									r.SetTop(rect, AnchorParam.Top, objectRect.Top);
								}
								else
								{
									r.SetTop(null, AnchorParam.Top, objectRect.Top);
								}
							}
							else
							{
								r.SetWidth(objectRect.Height);
								r.SetHeight(objectRect.Width);
								if ((int)anchored.HorizontalPosition < 20)
								{
									r.SetBottom(rect, AnchorParam.Left, -objectRect.Left);
								}
								else
								{
									r.SetBottom(null, AnchorParam.Bottom, -objectRect.Left);
								}
								if ((int)anchored.VerticalPosition < 20)
								{
									r.SetLeft(rect, AnchorParam.Top, objectRect.Top);
								}
								else
								{
									r.SetLeft(null, AnchorParam.Left, objectRect.Top);
								}
							}
							// BelowText is tested before AboveText, so an object with both flags
							// set lands in the u list. An object with neither flag goes to t.
							if (obj.BelowText)
							{
								page.u().Add(f);
							}
							else if (obj.AboveText)
							{
								page.v().Add(f);
							}
							else
							{
								page.t().Add(f);
							}
							objects.Add(f);
							f.BuildChildren(this);
						}
					}
				}
			}
			// Relays out the page so that the new fragment and object rectangles get their
			// positions. The fragment's rect then becomes the anchor that the next
			// CreateTextFragment call places its block after.
			page.PerformLayout();
			cursor.PendingRect = rect;
			cursor.PendingFragment = fragment;
			column.Blocks.Add(fragment);
			cursor.IsFirstPage = true;
			return fragment;
		}
		/// <summary>
		/// Justification runs first, while the last fragment still carries its flags. After that,
		/// h, g and f are cleared on the column's last block, but only when that block is a
		/// TextFragment.
		/// </summary>
		static void ResetLastFragmentFlags(ColumnCursor cursor)
		{
			if (cursor.Alignment == VerticalAlignment.Justify)
			{
				JustifyBlocks(cursor);
			}
			List<BlockElement> blocks = cursor.CurrentColumn.Blocks;
			int last = blocks.Count - 1;
			if (last >= 0)
			{
				TextFragment f = blocks[last] as TextFragment;
				if (f != null)
				{
					f.h = false;
					f.g = false;
					f.f = false;
				}
			}
		}
		/// <summary>
		/// Called when a column is finished. It applies center or bottom alignment (justify is
		/// handled by ResetLastFragmentFlags), lays out line numbers for the page style, and resets
		/// the cursor ordinal.
		/// </summary>
		void ArrangeBlocks(ColumnCursor cursor, bool clearPending)
		{
			if (clearPending)
			{
				pendingItems.Clear();
			}
			switch (cursor.Alignment)
			{
				case VerticalAlignment.Center:
					AlignBlocksToCenter(cursor);
					break;
				case VerticalAlignment.Bottom:
					AlignBlocksToBottom(cursor);
					break;
				default:
					break;
			}
			var si = cursor.PageStyle;
			if (si != null)
			{
				LayoutLineNumbers(cursor, si);
				// When si.l is false and si.j is set, si.o is carried over from si.p.
				if (!si.l && si.j)
				{
					si.o = si.p;
				}
			}
			cursor.Ordinal = 0;
		}
		/// <summary>
		/// Spreads the column's leftover space evenly over the gaps between its blocks. Blocks with
		/// d set are not counted, and a counted block with e set cancels justification. Nothing
		/// happens when fewer than two blocks count or when the blocks already overflow the column.
		/// </summary>
		static void JustifyBlocks(ColumnCursor cursor)
		{
			PageColumn col = cursor.CurrentColumn;
			LayoutRect r = col.Rect;
			List<BlockElement> blocks = col.Blocks;
			int blocksCount = blocks.Count;
			int blockCount2 = blocksCount;
			float max = r.P0Y;
			for (var i = 0; i < blocksCount; i++)
			{
				BlockElement f = blocks[i];
				if (f.d)
				{
					blockCount2--;
				}
				else if (f.e)
				{
					return;
				}
				max = Math.Max(max, f.Rect.P2Y);
			}
			if (blockCount2 < 2)
				return;
			if (!cursor.IsVertical)
			{
				// Example: column bottom 700, lowest block bottom 640 and 4 counted blocks give a
				// gap of 60 / 3 = 20. The j-th counted block moves down by 20 * j, so the blocks
				// shift by 0, 20, 40 and 60.
				var width = (r.P2Y - max) / (blockCount2 - 1);
				if (width < 0) return;
				int j = 0;
				for (var i = 0; i < blocksCount; i++)
				{
					TextFragment f = blocks[i] as TextFragment;
					if (f != null)
					{
						if (j > 0)
						{
							// Anchored objects on the fragment move with it only when their
							// vertical position's integer value is below 20. Others keep their
							// place.
							f.hx_.Y += width * j;
							var or = f.i;
							if (or != null)
							{
								for (var k = 0; k < or.Count; k++)
								{
									ObjectRect os = or[k];
									if ((int)((AnchoredObject)os.Tag).VerticalPosition < 20)
									{
										os.Y += width * j;
									}
								}
							}
							// The block's top constraint grows by a single gap, while its stored
							// position moves by the accumulated gap.
							var rp = f.Rect.GetPositionConstraint(TargetParam.Top);
							rp.Offset += width;
						}
						j++;
					}
					else
					{
						TableFragment tf = blocks[i] as TableFragment;
						if (tf != null)
						{
							if (j > 0)
							{
								// A table with d set is shifted in its constraint only; it does
								// not move its stored position and does not advance j.
								if (!tf.d)
								{
									tf.ht_.Y += width * j;
								}
								var rp2 = tf.Rect.GetPositionConstraint(TargetParam.Top);
								rp2.Offset += width;
							}
							if (!tf.d)
							{
								j++;
							}
						}
					}
				}
			}
			else
			{
				var rect = cursor.PendingRect;
				float width;
				if (!cursor.IsReversed)
				{
					width = r.P0X - rect.P0X;
				}
				else
				{
					width = rect.P0Y - r.P0Y;
				}
				// In vertical text the leftover space is the X distance from the column's start to
				// the pending rectangle, which is negative when there is room. A zero or positive
				// value means no room, so nothing moves.
				if (width >= 0)
					return;
				// Example: 4 blocks and -90 left over give -30 per gap. The block at index i moves
				// by -30 * i along X, and index 0 does not move.
				width = width / (blocksCount - 1);
				for (var i = 1; i < blocksCount; i++)
				{
					var f = blocks[i] as TextFragment;
					if (f != null)
					{
						f.hx_.X += width * i;
						var or = f.i;
						if (or != null)
						{
							for (var k = 0; k < or.Count; k++)
							{
								ObjectRect os = or[k];
								if ((int)((AnchoredObject)os.Tag).HorizontalPosition < 20)
								{
									os.X += width * i;
								}
							}
						}
						var position = f.Rect.GetPositionConstraint(TargetParam.Right);
						position.Offset += width;
					}
				}
			}
			cursor.CurrentPage.LayoutPage.PerformLayout();
		}
		/// <summary>
		/// Pushes the blocks of the last page section down against its bottom. Each column is
		/// collapsed to its content, the page is laid out again, and the text fragments are shifted
		/// by how much the section shrank.
		/// </summary>
		static void AlignBlocksToBottom(ColumnCursor cursor)
		{
			Page page = cursor.CurrentPage.LayoutPage;
			List<PageSection> pageSections = page.Sections;
			PageSection section = pageSections[0];
			LayoutRect topRect = section.Rect;
			bool vertical = cursor.IsVertical;
			// The first section's top (or right, when vertical) constraint is removed, so the
			// section can move once the last section's size changes.
			topRect.RemoveConstraint(!vertical ? TargetParam.Top : TargetParam.Right);
			PageSection section2 = pageSections[pageSections.Count - 1];
			var lastRect = section2.Rect;
			// The section size is saved before the columns collapse; the difference after layout
			// is the distance to shift.
			float dwHeight = !vertical ? lastRect.Height : lastRect.Width;
			List<PageColumn> cs = section2.Columns;
			for (int k = 0; k < cs.Count; k++)
			{
				PageColumn col = cs[k];
				LayoutRect margin = col.Rect;
				List<BlockElement> blocks = col.Blocks;
				int blocksCount = blocks.Count;
				if (!vertical)
				{
					float max = margin.P0Y;
					BlockElement f2 = null;
					for (var i = 0; i < blocksCount; i++)
					{
						BlockElement f = blocks[i];
						// The column's bottom is tied to its lowest block that does not have e
						// set. A column with no such block gets zero height, and each column then
						// sets a minimum height for the section.
						if (!f.e && max < f.Rect.P2Y)
						{
							max = f.Rect.P2Y;
							f2 = f;
						}
					}
					margin.RemoveConstraint(TargetParam.Bottom);
					if (f2 != null)
						margin.SetBottom(f2.Rect, AnchorParam.Bottom, 0);
					else
						margin.SetHeight(0);
					lastRect.AppendMinHeight(margin, AnchorParam.Height, 0, 1);
				}
				else
				{
					margin.RemoveConstraint(TargetParam.Left);
					if (blocksCount != 0)
					{
						margin.SetLeft(blocks[blocksCount - 1].Rect, AnchorParam.Left, 0);
					}
					else
					{
						margin.SetWidth(0);
					}
					lastRect.AppendMinWidth(margin, AnchorParam.Width, 0, 1);
				}
			}
			page.PerformLayout();
			if (!vertical)
			{
				// Example: the section was 500 high and is 320 after collapsing, so each text
				// fragment and its anchored objects with vertical position below 20 move down by
				// 180. Tables are not shifted here.
				dwHeight -= lastRect.Height;
				for (int k = 0; k < cs.Count; k++)
				{
					var blocks = cs[k].Blocks;
					var blockscount = blocks.Count;
					for (var i = 0; i < blockscount; i++)
					{
						var f = blocks[i] as TextFragment;
						if (f != null)
						{
							f.hx_.Y += dwHeight;
							var or = f.i;
							if (or != null)
							{
								for (var j = 0; j < or.Count; j++)
								{
									ObjectRect os = or[j];
									if ((int)((AnchoredObject)os.Tag).VerticalPosition < 20)
									{
										os.Y += dwHeight;
									}
								}
							}
						}
					}
				}
			}
			else
			{
				// In vertical text the shift is the new width minus the old one, so the X offset
				// is negative when the section narrowed.
				dwHeight = lastRect.Width - dwHeight;
				for (int k = 0; k < cs.Count; k++)
				{
					var blocks = cs[k].Blocks;
					var blockscount = blocks.Count;
					for (var i = 0; i < blockscount; i++)
					{
						var f = blocks[i] as TextFragment;
						if (f != null)
						{
							f.hx_.X += dwHeight;
							var or = f.i;
							if (or != null)
							{
								for (var j = 0; j < or.Count; j++)
								{
									ObjectRect os = or[j];
									if ((int)((AnchoredObject)os.Tag).HorizontalPosition < 20)
									{
										os.X += dwHeight;
									}
								}
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// Centers the last section's content between the page border rectangle's top and bottom.
		/// Two flexible rectangles are inserted before and after it, the columns are collapsed, and
		/// the text fragments are shifted by the space placed before.
		/// </summary>
		static void AlignBlocksToCenter(ColumnCursor cursor)
		{
			Page page = cursor.CurrentPage.LayoutPage;
			LayoutRect contentMargin = cursor.CurrentPage.BorderRect;
			List<PageSection> pageSections = page.Sections;
			PageSection pageSection = pageSections[pageSections.Count - 1];
			LayoutRect pageMargin = pageSection.Rect;
			List<PageColumn> pageColumns = pageSection.Columns;
			// If any column's content already reaches within 0.1 of the border rectangle's far
			// edge, there is no room to center, so the method returns before changing anything.
			for (int j = 0; j < pageColumns.Count; j++)
			{
				List<BlockElement> fs = pageColumns[j].Blocks;
				int fsc = fs.Count;
				if (!cursor.IsVertical)
				{
					for (int i = 0; i < fsc; i++)
					{
						BlockElement f = fs[i];
						if (!f.e && contentMargin.P2Y - f.Rect.P2Y < 0.1f)
						{
							return;
						}
					}
				}
				else
				{
					if (fsc != 0)
					{
						if (!cursor.IsReversed)
						{
							if (fs[fsc - 1].Rect.P0X - contentMargin.P0X < 0.1f)
							{
								return;
							}
						}
						else if (contentMargin.P2Y - fs[fsc - 1].Rect.P0Y < 0.1f)
						{
							return;
						}
					}
				}
			}
			LayoutRect topRect = pageSections[0].Rect;
			// placeBefore fills the space between the border rectangle's start and the first
			// section. placeAfter fills the space between the last section and the border
			// rectangle's end. Both get the same star weight of 1.
			LayoutRect r0 = page.c("placeBefore");
			if (!cursor.IsVertical)
			{
				topRect.RemoveConstraint(TargetParam.Top);
				r0.SetStarHeight(1);
				r0.SetBottomAndOpposite(topRect, AnchorParam.Top, 0);
				r0.SetTop(contentMargin, AnchorParam.Top, 0);
				r0.SetLeft(null, AnchorParam.Left, 0);
				r0.SetRight(null, AnchorParam.Right, 0);
			}
			else
			{
				topRect.RemoveConstraint(TargetParam.Right);
				r0.SetStarWidth(1);
				r0.SetLeftAndOpposite(topRect, AnchorParam.Right, 0);
				if (!cursor.IsReversed)
				{
					r0.SetRight(contentMargin, AnchorParam.Right, 0);
					r0.SetTop(null, AnchorParam.Top, 0);
					r0.SetBottom(null, AnchorParam.Bottom, 0);
				}
				else
				{
					r0.SetAngle(topRect, 0);
					r0.SetRight(contentMargin, AnchorParam.Top, 0);
					r0.SetTop(null, AnchorParam.Left, 0);
					r0.SetBottom(null, AnchorParam.Right, 0);
				}
			}
			LayoutRect r1 = page.c("placeAfter");
			if (!cursor.IsVertical)
			{
				pageMargin.RemoveConstraint(TargetParam.Bottom);
				r1.SetStarHeight(1);
				r1.SetTopAndOpposite(pageMargin, AnchorParam.Bottom, 0);
				r1.SetBottom(contentMargin, AnchorParam.Bottom, 0);
				r1.SetLeft(null, AnchorParam.Left, 0);
				r1.SetRight(null, AnchorParam.Right, 0);
			}
			else
			{
				pageMargin.RemoveConstraint(TargetParam.Left);
				r1.SetStarWidth(1);
				r1.SetRightAndOpposite(pageMargin, AnchorParam.Left, 0);
				if (!cursor.IsReversed)
				{
					r1.SetLeft(contentMargin, AnchorParam.Left, 0);
					r1.SetTop(null, AnchorParam.Top, 0);
					r1.SetBottom(null, AnchorParam.Bottom, 0);
				}
				else
				{
					r1.SetAngle(pageMargin, 0);
					r1.SetLeft(contentMargin, AnchorParam.Bottom, 0);
					r1.SetTop(null, AnchorParam.Left, 0);
					r1.SetBottom(null, AnchorParam.Right, 0);
				}
			}
			// Columns are collapsed to their content as in AlignBlocksToBottom, so the last
			// section's size is set by its blocks and the rest of the height goes to the two star
			// rectangles.
			pageColumns = pageSection.Columns;
			for (int j = 0; j < pageColumns.Count; j++)
			{
				PageColumn col = pageColumns[j];
				LayoutRect margin = col.Rect;
				List<BlockElement> blocks = col.Blocks;
				int blocksCount = blocks.Count;
				if (!cursor.IsVertical)
				{
					float max = margin.P0Y;
					BlockElement f2 = null;
					for (var i = 0; i < blocksCount; i++)
					{
						BlockElement f = blocks[i];
						if (!f.e && max < f.Rect.P2Y)
						{
							max = f.Rect.P2Y;
							f2 = f;
						}
					}
					margin.RemoveConstraint(TargetParam.Bottom);
					if (f2 != null)
						margin.SetBottom(f2.Rect, AnchorParam.Bottom, 0);
					else
						margin.SetHeight(0);
					pageMargin.AppendMinHeight(margin, AnchorParam.Height, 0, 1);
				}
				else
				{
					margin.RemoveConstraint(TargetParam.Left);
					if (blocksCount != 0)
					{
						margin.SetLeft(blocks[blocksCount - 1].Rect, AnchorParam.Left, 0);
					}
					else
					{
						margin.SetWidth(0);
					}
					pageMargin.AppendMinWidth(margin, AnchorParam.Width, 0, 1);
				}
			}
			page.PerformLayout();
			if (!cursor.IsVertical)
			{
				// After layout, the height of placeBefore is how far the content must move down.
				// In vertical text its width is used as a negative X shift instead.
				float dy = r0.Height;
				for (int j = 0; j < pageColumns.Count; j++)
				{
					var blocks = pageColumns[j].Blocks;
					var blockscount = blocks.Count;
					for (var i = 0; i < blockscount; i++)
					{
						var f = blocks[i] as TextFragment;
						if (f != null)
						{
							f.hx_.Y += dy;
							var or = f.i;
							if (or != null)
							{
								for (var k = 0; k < or.Count; k++)
								{
									ObjectRect os = or[k];
									if ((int)((AnchoredObject)os.Tag).VerticalPosition < 20)
									{
										os.Y += dy;
									}
								}
							}
						}
					}
				}
			}
			else
			{
				float dx = -r0.Width;
				for (int j = 0; j < pageColumns.Count; j++)
				{
					var blocks = pageColumns[j].Blocks;
					var blockscount = blocks.Count;
					for (var i = 0; i < blockscount; i++)
					{
						var f = blocks[i] as TextFragment;
						if (f != null)
						{
							f.hx_.X += dx;
							var or = f.i;
							if (or != null)
							{
								for (var k = 0; k < or.Count; k++)
								{
									ObjectRect os = or[k];
									if ((int)((AnchoredObject)os.Tag).HorizontalPosition < 20)
									{
										os.X += dx;
									}
								}
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// Measures items against a column without placing them. height starts at -1, and the
		/// method returns true only when some measured height exceeds 0.1 or the column measure
		/// reports m.
		/// </summary>
		internal bool TryLayoutItems(PageLayoutContext context, List<LayoutItem> items, PageColumn column, out float height)
		{
			height = -1;
			ColumnMeasure measure = new ColumnMeasure(context, column);
			List<LayoutItem2> fragments = new List<LayoutItem2>();
			bool continued = false;
			// hasPendingLine is true only while the items are being measured and is set back to
			// false after the loop.
			hasPendingLine = true;
			for (int i = 0; i < items.Count; i++)
			{
				LayoutItem item = items[i];
				if (item is ParagraphLayout)
				{
					ParagraphLayout paragraph = (ParagraphLayout)item;
					// A paragraph is added by an() when it can be; otherwise a new text layout is
					// built with left-aligned object placement and added as a ParagraphItem.
					if (!an(fragments, paragraph, ref continued, ObjectPlacement.LeftAligned, true, false))
					{
						TextLayout layout = @as(paragraph, ref continued, paragraph.Style, ObjectPlacement.LeftAligned, true);
						fragments.Add(new ParagraphItem(layout, paragraph, false));
					}
				}
				else if (item is TableLayout)
				{
					AppendTableFragment(fragments, (TableLayout)item);
				}
				else
				{
					// Items that are neither paragraphs nor tables add nothing and skip the
					// measurement step.
					continue;
				}
				// fragments keeps growing across items, so each call measures every item so far.
				// The largest result is kept as height.
				if (fragments.Count > 0)
				{
					height = Math.Max(height, LayoutFragments(fragments, measure));
				}
			}
			hasPendingLine = false;
			return height > 0.1f || measure.m;
		}
	}
}
