// Join: PivotCellNode (the pivot layout engine's axis tree node: field mdz, item mdy,
// data field mea, parent cf, children p, item list o) is CellAddress, the pivot header's source
// node (PivotFieldSettings.Source, ChainMatcher): the same node by another version's names.
global using PivotCellNode = GrapeCity.Documents.Excel.CellAddress;
