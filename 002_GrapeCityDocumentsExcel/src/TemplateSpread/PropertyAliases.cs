// The typed property keys stand in TemplateSpread/PropertyKey.cs; the style and font records of
// the root namespace (CellFormat.cs, FontData.cs, BorderSet.cs, ...) name the class without its
// namespace.
global using PropertyKey = GrapeCity.Documents.Excel.TemplateSpread.PropertyKey;
// So do they the property bag of those keys (TemplateSpread/PropertyBag.cs) they derive from;
// SupportingPropertyBag.cs's bag of typed items (a rich value's supporting property bag) is SupportingPropertyBag.
global using PropertyBag = GrapeCity.Documents.Excel.TemplateSpread.PropertyBag;
