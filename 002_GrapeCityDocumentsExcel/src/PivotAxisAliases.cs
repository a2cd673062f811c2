// The axis a pivot field is placed on (hidden, page, row, column, values): the pivot table and
// field files name it AxisType2, the readers and writers PivotFieldPlacement (IPivotEngine.cs); one enum.
global using AxisType2 = GrapeCity.Documents.Excel.PivotFieldPlacement;
