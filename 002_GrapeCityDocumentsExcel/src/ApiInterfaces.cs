using System.Collections;
using System.IO;

namespace GrapeCity.Documents.Excel
{
    /// <summary>A table of values a template or a sheet table is filled from: rows of columns found by name or position.</summary>
    public interface ITableDataSource
    {
        int GetRowCount();

        int GetColumnCount();

        /// <summary>The position of the column of that name, or -1.</summary>
        int GetColumnIndex(string columnName);

        string GetColumnName(int column);

        object GetValue(int row, int column);
    }

    /// <summary>The data rows of a table.</summary>
    public interface ITableRows : IEnumerable
    {
        int Count { get; }

        ITableRow this[int index] { get; }

        /// <summary>Adds a row at the position (at the end for -1).</summary>
        ITableRow Add(int position = -1);

        void Add(int position, int count);

        void Delete(int position, int count);
    }

    /// <summary>A data row of a table.</summary>
    public interface ITableRow
    {
        int Index { get; }

        IRange Range { get; }

        void Delete();
    }

    /// <summary>A column of a table.</summary>
    public interface ITableColumn
    {
        int Index { get; }

        string Name { get; set; }

        IRange Range { get; }

        IRange DataBodyRange { get; }

        IRange Total { get; }

        TotalsCalculation TotalsCalculation { get; set; }

        void Delete();
    }

    /// <summary>The columns of a table.</summary>
    public interface ITableColumns
    {
    }

    /// <summary>A table style of the workbook.</summary>
    public interface ITableStyle
    {
        string Name { get; }

        /// <summary>Whether the style is offered for pivot tables.</summary>
        bool ShowAsAvailablePivotStyle { get; }
    }

    /// <summary>The table styles of a workbook.</summary>
    public interface ITableStyleCollection
    {
        /// <summary>The style of that name, or null when the workbook has none.</summary>
        ITableStyle this[string name] { get; }
    }

    /// <summary>A control of a cell (check box or others) over a range.</summary>
    public interface ICellControl
    {
    }

    /// <summary>
    /// The picture of a shape as the model keeps it: its bytes and image type, its crop, whether it
    /// is decorative, the link it is read from, and whether it is a background picture of the
    /// sheet (IsBackground: it then stands in the sheet's BackgroundPictures, not in its Shapes).
    /// </summary>
    internal interface IPictureFormatCore
    {
        bool IsBackground { get; }

        Drawing.ICrop Crop { get; }

        bool Decorative { get; set; }

        byte[] Fill { get; }

        Drawing.ImageType Type { get; }

        string Reference { get; }
    }
}

namespace GrapeCity.Documents.Excel.Drawing
{
    /// <summary>The picture format of a shape as the drawing code sees it (PictureFormat).</summary>
    internal interface IPictureFormatCore : GrapeCity.Documents.Excel.IPictureFormatCore
    {
    }

    /// <summary>The picture of a shape.</summary>
    public interface IPictureFormat
    {
    }

    /// <summary>How a picture is cropped in its shape: the picture's size and offset against the shape's.</summary>
    public interface ICrop
    {
        double PictureWidth { get; set; }

        double PictureHeight { get; set; }

        double PictureOffsetX { get; set; }

        double PictureOffsetY { get; set; }

        double ShapeWidth { get; }

        double ShapeHeight { get; }
    }

    /// <summary>The adjustment values of a shape's geometry.</summary>
    public interface IAdjustments
    {
        int Count { get; }

        double this[int index] { get; }
    }

    /// <summary>The shapes of a sheet.</summary>
    public interface IShapes : System.Collections.Generic.IEnumerable<IShape>
    {
        int Count { get; }

        IShape this[int index] { get; }

        IShape this[string name] { get; }

        /// <summary>Adds a picture of the stream's image at left, top with width and height (points).</summary>
        IShape AddPicture(string name, Stream stream, ImageType type, double left, double top, double width, double height);
    }

    /// <summary>What a shape or chart builds its drawing model from (Shape2, PictureFormat, ChartSeries).</summary>
    internal interface IModelHolder<T>
    {
        T BuildModel(DrawingContext2 context, bool reuse = true);
    }

    /// <summary>A comment shape that reads itself from and writes itself to its model (CommentShape2, ThreadedCommentShape).</summary>
    internal interface FormatConverter<T>
    {
        void ApplyModel(T model, DrawingContext2 context);

        T BuildModel(DrawingContext2 context, bool reuse = true);
    }

    /// <summary>A chart part that writes itself as a model of the chart document.</summary>
    internal interface IModelProvider<T>
    {
        T ToModel(DrawingContext2 context, bool reuse = true);
    }
}

namespace GrapeCity.Documents.Excel.Forms
{
    /// <summary>A spinner form control.</summary>
    public interface ISpinner : IControl<ISpinner>, IRangeBase
    {
    }

    /// <summary>A label form control.</summary>
    public interface ILabel : IControl<ILabel>, IContentControl
    {
    }
}

namespace GrapeCity.Documents.Excel.ViewModel
{
    /// <summary>Measures the width of a cell's text (by characters of one width, or without limit).</summary>
    internal interface IWidthMeasure
    {
        double Width { get; }

        bool Unlimited { get; }

        double MeasureWidth(string text);

        double MeasureWidth(TextRunList runs);
    }
}
