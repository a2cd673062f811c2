// The typed property keys stand in TemplateSpread/PropertyKey.cs; the style and font records of
// the root namespace (CellFormat.cs, FontData.cs, BorderSet.cs, ...) name the class without its
// namespace.
global using PropertyKey = GrapeCity.Documents.Excel.TemplateSpread.PropertyKey;
// So do they the property bag of those keys (TemplateSpread/PropertyBag.cs) they derive from;
// SupportingPropertyBag.cs's bag of typed items (a rich value's supporting property bag) is SupportingPropertyBag.
global using PropertyBag = GrapeCity.Documents.Excel.TemplateSpread.PropertyBag;

using System;

namespace GrapeCity.Documents.Excel.TemplateSpread
{
  internal partial class PropertyKey
  {
    /// <summary>Defines and registers a key, as Define does (the name the style records call it by).</summary>
    public static PropertyKey b(string name, object defaultValue, Type instanceType, Type ownerType) => PropertyKey.Define(name, defaultValue, instanceType, ownerType);
  }
}
