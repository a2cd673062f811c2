/*
 * Plain data holder for a number format code, a font id and a set of style flags, all public
 * fields with no validation.
 */
namespace GrapeCity.Documents.Excel
{
	internal class MetadataType
	{
		public string FormatCode;

		public int FontId;

		public bool IsBold;

		public bool IsItalic;

		public bool IsUnderline;

		public bool IsStrikethrough;

		public bool IsWrapped;

		public bool IsShrunk;

		public bool IsLocked;

		public bool IsHiddenFormula;

		public bool HasBorder;

		public bool HasFill;

		public bool HasAlignment;
	}
}
