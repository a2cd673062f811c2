/*
 * Rectangle given by its edge coordinates plus a list of widths. Width and Height are computed
 * from the mutable edges on every read.
 */
using System.Collections.Generic;

namespace GrapeCity.Documents.Rendering
{
	internal class RectangleBounds
	{
		private readonly List<float> widths;

        internal float left;

        internal float right;

        internal float top;

        internal float bottom;

		internal RectangleBounds(List<float> widths, float left, float right, float top, float bottom)
		{
            this.widths = widths;
			this.left = left;
			this.right = right;
			this.top = top;
			this.bottom = bottom;
		}

		internal List<float> Widths
		{
			get
			{
				return widths;
			}
		}

		internal float Width
		{
			get
			{
				// For example, left 10 and right 50 give 40; a right edge smaller than the left
				// edge gives a negative width.
				return right - left;
			}
		}

		internal float Height
		{
			get
			{
				return bottom - top;
			}
		}
	}
}
