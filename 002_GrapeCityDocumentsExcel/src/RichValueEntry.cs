/*
 * Plain mutable record of one rich value entry; callers set its six public fields.
 */
#nullable disable
namespace GrapeCity.Documents.Excel
{
  internal class RichValueEntry
  {
    public MetadataRecord Kind;
    public RowBlock Layout;
    public RichValueKey Key;
    public RichValueRef Index;
    public int Flags;
    public PivotFieldKind Payload;
  }
}
