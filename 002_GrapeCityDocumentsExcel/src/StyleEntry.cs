/*
 * Pairs a cell format with its extra style options, and Clone copies both while keeping a null
 * member null.
 */
namespace GrapeCity.Documents.Excel
{
    internal class StyleEntry : ICopyable<StyleEntry>
    {
        // スタイル
        public CellFormat4? Format;
        public CellStyleOptions? Extension;

        public StyleEntry Clone()
        {
            // Extension's Clone result is cast back to CellStyleOptions.
            return new StyleEntry()
            {
                Format = Format?.Clone(),
                Extension = (CellStyleOptions?)Extension?.Clone()
            };
        }
    }
}
