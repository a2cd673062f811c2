// ConditionalFormatRule is ConditionalFormat2 under another version's name: the same
// conditional formatting rule with the same letters (a priority, bu cells, s differential format,
// y pivot flag, Id, Priority, Range, Ranges).
global using ConditionalFormatRule = GrapeCity.Documents.Excel.ConditionalFormat2;

// ColumnFilter is FilterCriteria under another version's name: the criteria of one auto filter
// column that ApplyFilter and the filter column readers pass on.
global using ColumnFilter = GrapeCity.Documents.Excel.FilterCriteria;

// SortCondition is SortFieldData under another version's name (a sort state's condition: b
// descending, c sort on, d custom list, f differential format, g/h icon).
global using SortCondition = GrapeCity.Documents.Excel.SortFieldData;

// DateFilterItem is DynamicFilter under another version's name (a dynamic date filter made from
// its DynamicFilterType, with the from/to values of the file).
global using DateFilterItem = GrapeCity.Documents.Excel.DynamicFilter;

// DataValidation3 is DataValidationRule under another version's name (the same rule with the
// same letters: k cells, o ime mode, p..s flags, t style, u..x texts, y sqref, z highlight).
global using DataValidation3 = GrapeCity.Documents.Excel.DataValidationRule;

// FillColorChoice is ColorChoice under another version's name (a fill's DrawingML colour, with
// the same six choices g..l).
global using FillColorChoice = GrapeCity.Documents.Excel.ColorChoice;

// LineColorChoice and TextColorChoice are ColorEntry under other names (a line's and a text's
// DrawingML colour, with the same six choices afk..afp).
global using LineColorChoice = GrapeCity.Documents.Excel.ColorEntry;
global using TextColorChoice = GrapeCity.Documents.Excel.ColorEntry;

// Threshold is ThresholdEffect (DrawingML's thresh of an a:alphaBiLevel or a:biLevel: one
// percentage, b), which the shape JSON and XML readers fill alike.
global using Threshold = GrapeCity.Documents.Excel.Drawing.OOModels.ThresholdEffect;
