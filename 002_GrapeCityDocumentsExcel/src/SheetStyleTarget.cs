/*
 * Lets font and border wrappers edit one indexed entry of the workbook's style table: reads come
 * from sr.apn(index), writes merge into that entry through Add, and colors other than RGB resolve
 * through the document.
 */
namespace GrapeCity.Documents.Excel
{
	internal class SheetStyleTarget : IFormatTarget
	{
		private readonly IWorkbookDocument document;
		private readonly int index;

		public SheetStyleTarget(IWorkbookDocument workbookDocument, int nIndex)
		{
			document = workbookDocument;
			index = nIndex;
		}

		public ICultureProvider OwnerContext
		{
			get { return document; }
		}

		public void ApplyFormat(CellFormat4 format, bool update = true)
		{
			// The update argument is not used; every write goes through Add.
			document.Events.sr.apn(index).Add(format, true);
		}

		public CellFormat4 GetFormat()
		{
			return document.Events.sr.apn(index);
		}


		public void ClearEdges(BorderSides sides)
		{
			document.Events.ClearBorderSides(sides, index);
		}

		public ColorValue ToColor(ThemeColor2 color)
		{
			if (color.Kind == ColorKind.RGB)
				return ColorValue.b(color.Value);
			return document.Events.GetColorValue(color);
		}
	}
}
