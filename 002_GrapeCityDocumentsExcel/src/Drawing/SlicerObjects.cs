using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.Drawing
{
    /// <summary>
    /// A slicer or timeline of a sheet (x14:slicer, timeline) as the sheet's slicer list keeps it
    /// (ShapeItem implements it). ShapeItem names its fields as a plain shape; the slicer and timeline
    /// parts read them by letters, in the same order: qk the name (Name), ql the alternative text,
    /// qm the cache it shows (Tag), qn the caption (Label), qo..qr the header, selection label, time
    /// level and scroll bar shown (Visible, Locked, Printable, Selectable; all true at first), qs the
    /// level and qt the selection level (Id, ZIndex; negative when unset), qu the scroll position
    /// (LastModified), qv the style (Comment), qw the extension list as written (Formula), qx the
    /// sheet. The renderers name the name TableName and the style StyleName.
    /// </summary>
    internal interface IShape2
    {
        string Name { get; set; }

        string AlternativeText { get; set; }

        string Tag { get; set; }

        string Label { get; set; }

        bool Visible { get; set; }

        bool Locked { get; set; }

        bool Printable { get; set; }

        bool Selectable { get; set; }

        int Id { get; set; }

        int ZIndex { get; set; }

        DateTime? LastModified { get; set; }

        string Comment { get; set; }

        string Formula { get; set; }

        Worksheet3 Sheet { get; }

        /// <summary>A copy of the slicer for another sheet.</summary>
        IShape2 CloneForSheet(IDrawingAnchor anchor);

        /// <summary>Adds the slicer to a sheet's slicer list.</summary>
        void Attach(IDrawingAnchor anchor);

        string qk { get => this.Name; set => this.Name = value; }

        string ql { get => this.AlternativeText; set => this.AlternativeText = value; }

        string qm { get => this.Tag; set => this.Tag = value; }

        string qn { get => this.Label; set => this.Label = value; }

        bool qo { get => this.Visible; set => this.Visible = value; }

        bool qp { get => this.Locked; set => this.Locked = value; }

        bool qq { get => this.Printable; set => this.Printable = value; }

        bool qr { get => this.Selectable; set => this.Selectable = value; }

        int qs { get => this.Id; set => this.Id = value; }

        int qt { get => this.ZIndex; set => this.ZIndex = value; }

        DateTime? qu { get => this.LastModified; set => this.LastModified = value; }

        string qv { get => this.Comment; set => this.Comment = value; }

        string qw { get => this.Formula; set => this.Formula = value; }

        Worksheet3 qx => this.Sheet;

        string TableName => this.Name;

        string StyleName => this.Comment;

        IShape2 aic(IDrawingAnchor anchor) => this.CloneForSheet(anchor);

        /// <summary>
        /// Takes the timeline off the sheet whose shape was deleted: the sheet's timeline holder
        /// (Merges) drops it, and the workbook drops its cache once no timeline uses it.
        /// </summary>
        void aid(IDrawingHost sheet) => ((TableSlicerHolder)((IDrawingAnchor)sheet).Merges).RemoveSlicerItem(this, false);
    }

    /// <summary>
    /// A slicer cache of the workbook (SlicerCache4 implements it): its name (qf, FieldName), the
    /// field it filters (qg, PivotFieldName), the pivot table that owns the field (qh), the slicers
    /// that show it (qi, Tables) and a copy for another workbook (aia).
    /// </summary>
    internal interface DrawingObject
    {
        string FieldName { get; set; }

        string PivotFieldName { get; set; }

        PivotTableModel PivotTable { get; }

        IShapeContainer SourceItems { get; }

        DrawingObject aia(IWorkbook2 workbook);

        string qf { get => this.FieldName; set => this.FieldName = value; }

        string qg { get => this.PivotFieldName; set => this.PivotFieldName = value; }

        object qh => this.PivotTable;

        IShapeContainer qi => this.SourceItems;

        IEnumerable<IShape2> Tables => this.SourceItems as IEnumerable<IShape2> ?? new List<IShape2>();
    }
}
