namespace GrapeCity.Documents.Excel.TemplateSpread
{
    /// <summary>
    /// One kind of per-cell setting of a template region (TemplateRegion.Processors: the cell
    /// styles, shapes, objects, texts, formulas and hyperlinks of a sheet, CellFragment and
    /// CommentFragment): Spans maps the cells to the setting's index; the region loads its
    /// fragments from the template sheet, moves, clips, remaps and merges them as it expands, and
    /// saves them to the target sheet.
    /// </summary>
    internal interface SheetFragmentBase
    {
        RangeMap<int> Spans { get; set; }

        void LoadFrom(Worksheet2 sheet);

        void SaveTo(Worksheet2 sheet);

        /// <summary>A copy of the fragment clipped to the ranges.</summary>
        SheetFragmentBase CloneFor(CalcOperand ranges);

        void RemapSpans(GrapeCity.Documents.Excel.Template.PageMapper mapper);

        /// <summary>Moves the cells by rows and columns.</summary>
        void ShiftRows(int rowOffset, int columnOffset);

        /// <summary>Lays the other fragment (of the same kind) over this one.</summary>
        void MergeFrom(SheetFragmentBase other);

        /// <summary>Hands this fragment's cells (and values) to the target (of the same kind).</summary>
        void CopyTo(SheetFragmentBase target);

        /// <summary>Moves the cells of the target sheet's setting by the row and column gaps a template's expansion opened.</summary>
        void MergeSpanChanges(Worksheet3 source, Worksheet3 target, AnchorCollection<int> rowChanges, AnchorCollection<int> columnChanges);
    }
}
