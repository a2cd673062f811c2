// ReferenceKind: what a template binding covers (ReportBinding.Target): Template.GeometryKind, whose
// Point (1) and Rect (2) SheetScope.cs names Cell and Range (TemplateSheetNode.cs casts 1 and 2 for the same choice).
global using ReferenceKind = GrapeCity.Documents.Excel.Template.GeometryKind;
// RichArrayItem: a value of the rich data arrays part (rdarray.xml's v: type t, text) that RichDataLoader.ReadArrays,
// RichValueSerializer and RichValueReader.cs read and write as a, b: the same record as ArrayItem (a property-bag array's v).
global using RichArrayItem = GrapeCity.Documents.Excel.ArrayItem;
