/*
 * Base for layout items: the item kind is fixed at construction, while the keep-with-next and
 * pinned flags start from constructor arguments and stay settable.
 */
namespace GrapeCity.Documents.Rendering
{
	internal class LayoutItemBase
	{
        private readonly LayoutItemKind kind;

        private bool keepWithNext;

        private bool isPinned;

        internal LayoutItemBase(LayoutItemKind kind, bool keepWithNext, bool isPinned)
		{
            this.kind = kind;
			this.keepWithNext = keepWithNext;
			this.isPinned = isPinned;
		}

		/// <summary>
		/// TableCellItem hides this and the two flags with new members of other types, so the value
		/// read depends on the reference's static type.
		/// </summary>
		internal LayoutItemKind Kind
		{
			get
			{
                return kind;
			}
		}

		internal bool KeepWithNext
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

		internal bool IsPinned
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
    }
}
