// Names of other versions for classes that stand, joined here for the drawing model's area.

// The pivot date grouping (PivotCalculationsAndKeys.cs, PivotTable2.cs, PivotDateGroupHelper.cs, DateRangeState.cs,
// CalcRangeInfo.cs, StateBinding.cs) names the group-by unit CalcAnchor (None, Range, Seconds,
// Minutes, Hours, Days, Months, Quarters, Years): it is GroupByType, the same members in the same
// order, which the pivot cache reader fills from fieldGroup/rangePr groupBy.
global using CalcAnchor = GrapeCity.Documents.Excel.GroupByType;



// The form control list of another version (FormControlCollection, SelectorItemCollection) names the
// kind of a control's formControlPr (objectType: Button, Radio, GBox, Label, Scroll, Drop, CheckBox,
// Spin, List) FormControlPrType: it is FormControlKind, the same values, which the importer reads.
global using FormControlPrType = GrapeCity.Documents.Excel.Forms.FormControlKind;

// The shape list names a rectangle of the sheet in points (left, top, width, height: a shape's
// cells as drawn, its print bounds, the rectangle a sheet turns into cells by ToCellRange)
// LayoutRect: it is RectD, the rectangle the sheet's GetCellRange reads.
global using LayoutRect = GrapeCity.Documents.Excel.RectD;
