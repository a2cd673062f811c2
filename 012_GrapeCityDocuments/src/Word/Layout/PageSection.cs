/*
 * Groups the page columns laid out for one document section and forwards Paint, Draw and Release
 * to each column in list order. Release runs on the columns before the base element. Columns
 * exposes the live list, which callers fill.
 */
using System.Collections.Generic;
using GrapeCity.Documents.Drawing;
namespace GrapeCity.Documents.Word.Layout
{
	public class PageSection : LayoutElement
	{
		private readonly Section section;

		private readonly List<PageColumn> columns;

		public Section WordSection => section;

		public List<PageColumn> Columns => columns;

		internal PageSection(Section section)
		{
			this.section = section;
			columns = new List<PageColumn>();
		}

		/// <summary>
		/// No visibility check is made here; each column's Paint and Draw check their own
		/// IsVisible.
		/// </summary>
		internal override void Paint(GcGraphics graphics)
		{
			List<PageColumn> list = columns;
			for (int i = 0; i < list.Count; i++)
			{
				list[i].Paint(graphics);
			}
		}

		internal override void Draw(GcGraphics graphics)
		{
			List<PageColumn> list = columns;
			for (int i = 0; i < list.Count; i++)
			{
				list[i].Draw(graphics);
			}
		}

		internal override void Release()
		{
			List<PageColumn> list = columns;
			for (int i = 0; i < list.Count; i++)
			{
				list[i].Release();
			}
			base.Release();
		}
	}
}
