/*
 * Layout item wrapping a table fragment. Its kind is TableFragment, keep-with-next and pinning
 * start off, and IsRepeated is a settable flag that starts false.
 */
using GrapeCity.Documents.Word.Layout;

namespace GrapeCity.Documents.Rendering
{
	internal class TableFragmentItem : LayoutItemBase
	{

        private readonly TableFragment fragment;

		private bool isRepeated;

        internal TableFragmentItem(TableFragment fragment)
            : base(LayoutItemKind.TableFragment, false, false)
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

		internal bool IsRepeated
		{
			get
			{
				return isRepeated;
			}
			set
			{
                isRepeated = value;
            }
        }
    }
}
