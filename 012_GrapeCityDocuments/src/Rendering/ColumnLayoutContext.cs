/*
 * Holds the working state for laying out one column of a text frame. It keeps the owning
 * TextFrameLayout, the target PageColumn and that column's Page, and reaches the document context
 * and block list through the owner. The internal fields below are set and read by callers while
 * the column fills.
 */
using GrapeCity.Documents.Layout;
using GrapeCity.Documents.Word.Layout;
using System.Collections.Generic;

namespace GrapeCity.Documents.Rendering
{
	internal class ColumnLayoutContext
	{
        private readonly TextFrameLayout owner;

        private readonly PageColumn column;

        private readonly Page page;

        private readonly bool isFirstFragment;

        /// <summary>
        /// This class never writes rect or the fields that follow it after construction; callers
        /// update them as the column is laid out.
        /// </summary>
        internal LayoutRect rect;

        internal GrapeCity.Documents.Word.Layout.TextFragment fragment;

        internal ParagraphLayoutItem paragraph;

        internal float offsetX;

        internal float offsetY;

        internal float width;

        internal float height;

        internal float spacing;

        internal bool isDone;

        internal bool isSplit;

        internal ColumnLayoutContext(TextFrameLayout owner, PageColumn column)
		{
            this.owner = owner;
            TextDirection direction = owner.Orientation;
			// Only the three horizontal directions count as a first fragment; any other
			// orientation of the owner gives false.
			switch (direction)
			{
                case TextDirection.Horizontal:
                case TextDirection.HorizontalVertical:
                case TextDirection.HorizontalRotated:
                    isFirstFragment = true;
                    break;
				default:
					isFirstFragment = false;
					break;
			}
			this.column = column;
			// The page is taken from the column once, here, and is not looked up again later.
			page = column.Page;
		}

        internal TextFrameLayout OwnerContext
		{
			get
			{
                return owner;
			}
		}

        internal DocumentLayoutContext DocumentContext
		{
			get
			{
				return owner.Context;
			}
		}

        internal List<BlockItem> Paragraphs
		{
			get
			{
				return owner.Items;
			}
		}

        internal PageColumn Column
		{
			get
			{
                return column;
			}
		}

        internal Page Page
		{
			get
			{
                return page;
			}
		}

        internal bool IsFirstFragment
		{
			get
			{
                return isFirstFragment;
			}
		}
	}
}
