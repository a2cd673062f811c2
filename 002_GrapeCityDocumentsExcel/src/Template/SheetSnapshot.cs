/*
 * Two field-for-field identical holders for four TemplateNode lists named Cells, Shapes, Names and
 * Tables. No list is initialized, so every field is null until assigned.
 */
namespace GrapeCity.Documents.Excel.Template
{
    internal class SheetSnapshot
    {
        public System.Collections.Generic.List<TemplateNode> Cells;
        public System.Collections.Generic.List<TemplateNode> Shapes;
        public System.Collections.Generic.List<TemplateNode> Names;
        public System.Collections.Generic.List<TemplateNode> Tables;
    }

    internal class SheetSnapshotCopy
    {
        public System.Collections.Generic.List<TemplateNode> Cells;
        public System.Collections.Generic.List<TemplateNode> Shapes;
        public System.Collections.Generic.List<TemplateNode> Names;
        public System.Collections.Generic.List<TemplateNode> Tables;
    }
}
