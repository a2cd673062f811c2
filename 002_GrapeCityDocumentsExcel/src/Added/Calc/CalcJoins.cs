// Names the first commit's files give to classes that stand under another name (rule 1: one class,
// its callers pointed at the fullest through a global alias).
// biv: the sort orientation Worksheet2.ApplyValidation hands to CanGroupRange (Rows, Columns).
global using biv = GrapeCity.Documents.Excel.SortOrientation;
