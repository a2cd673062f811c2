// Joins of the pivot table model (PivotTableModel.Layout.cs) with the classes that stand under
// the other version's names (PivotTableModel.cs, kept out, is that version of the same class):
// PivotRenderer, the model's layout engine (new PivotRenderer(this); RefreshRenderer, Layout,
// RefreshCells, ClearRenderer, GetItemRanges, GetCellText, IndexOfName, ResetRendererState call it),
// is PivotLayoutEngine, which the other version makes the same way (new PivotLayoutEngine(this))
// and calls at the same places: bm = RefreshLayout, bl = RebuildPivotTable, bk =
// UpdateLayoutMetrics, a = RefreshDisplayRange, aw = GetRangesForItems, j =
// BuildGetPivotDataFormula, ba = FindFieldIndexByName, c = RefreshItemOrder.
global using PivotRenderer = GrapeCity.Documents.Excel.PivotLayoutEngine;
