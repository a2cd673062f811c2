// The template engine's name for a region of cells (Add(range), AddAll, GetAll, Clone, Offset,
// IsEmpty, Bounds, and the letters aa/ac/k/n/w) is CalcOperand's: the same members.
global using RegionCollection = GrapeCity.Documents.Excel.CalcOperand;
// Its entries (RegionEntry in Template/PageMapper.cs: ivk, ivl the columns, e the row spans) are CalcOperand's
// CellRun; src/RegionEntry.cs is another version's class under that name, kept out (staging.kept.props).
global using RegionEntry = GrapeCity.Documents.Excel.CellRun;
