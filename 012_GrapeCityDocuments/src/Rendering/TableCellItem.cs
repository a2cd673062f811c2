/*
 * Table layout item built around a TableFragment, with base kind Table2 and pinning off. It also
 * stores a row range and left and right offsets that callers set. Kind, KeepWithNext and IsPinned
 * hide the base members with their own int and float fields. Through this type they start at 0 and
 * do not reflect the constructor's values, which are reached only through a LayoutItemBase
 * reference.
 */
using GrapeCity.Documents.Word.Layout;

namespace GrapeCity.Documents.Rendering
{
	internal class TableCellItem : LayoutItemBase
	{

        private readonly TableFragment fragment;

		private int firstRowIndex;

		private int lastRowIndex;

		private int kind;

		private float keepWithNext;

		private float isPinned;

		private float leftOffset;

		private float rightOffset;

        internal TableCellItem(TableFragment fragment, bool keepWithNext)
            : base(LayoutItemKind.Table2, keepWithNext, false)
		{
            this.fragment = fragment;
		}

		internal TableFragment Fragment
		{
			get
			{
				return fragment;
			}
		}

		internal int FirstRowIndex
		{
			get
			{
				return firstRowIndex;
			}
			set
			{
                firstRowIndex = value;
            }
        }

		internal int LastRowIndex
		{
			get
			{
				return lastRowIndex;
			}
			set
			{
                lastRowIndex = value;
            }
        }

		internal new int Kind
		{
			get
			{
				return kind;
			}
			set
			{
                kind = value;
            }
        }

		internal new float KeepWithNext
		{
			get
			{
				return keepWithNext;
			}
			set
			{
                keepWithNext = value;
            }
        }

		internal new float IsPinned
		{
			get
			{
				return isPinned;
			}
			set
			{
                isPinned = value;
            }
        }

		internal float LeftOffset
		{
			get
			{
				return leftOffset;
			}
			set
			{
                leftOffset = value;
            }
        }

		internal float RightOffset
		{
			get
			{
				return rightOffset;
			}
			set
			{
                rightOffset = value;
            }
        }
    }
}
