// The template engine's name for a region of cells (Add(range), AddAll, GetAll, Clone, Offset,
// IsEmpty, Bounds, and the letters aa/ac/k/n/w) is CalcOperand's: the same members.
global using RegionCollection = GrapeCity.Documents.Excel.CalcOperand;
