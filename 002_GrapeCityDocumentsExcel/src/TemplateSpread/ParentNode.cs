namespace GrapeCity.Documents.Excel.TemplateSpread
{
  /// <summary>
  /// A node of the style tree that knows the bag or list holding it; PropertyBag and ParentedList
  /// set Parent when a node is stored in them and clear it when it is taken out.
  /// </summary>
  internal interface IParentNode
  {
    IParentNode Parent { get; set; }
  }

  /// <summary>
  /// The kind of property values that are lists: a PropertyKey whose type derives from it creates
  /// a fresh list on first read instead of returning a shared default.
  /// </summary>
  internal abstract class ListValueBase
  {
  }
}
