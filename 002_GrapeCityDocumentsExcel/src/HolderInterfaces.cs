using GrapeCity.Documents.Excel.Drawing;

namespace GrapeCity.Documents.Excel
{
    /// <summary>The holder of a sheet's slicers as the slicer code sees it (ShapeHolder): its slicers as items (qa).</summary>
    internal interface ISlicerShapeOwner : IShapeOwner
    {
        new ISlicerItemSource qa { get; }
    }

    /// <summary>
    /// The base of the holders of a sheet's slicers: the slicer list (qa) is the holder's own, when
    /// it holds one.
    /// </summary>
    internal abstract class ShapeOwnerBase
    {
        public SlicerList qa
        {
            get { return (this as IShapeOwner)?.Slicers; }
        }
    }

    /// <summary>The holder of a sheet's table slicers (TableSlicerHolder): their shape list (TableSlicers), also as a shape container (qj).</summary>
    internal interface ITableSlicerHolder
    {
        ShapeList TableSlicers { get; }

        IShapeContainer qj { get; }
    }

    /// <summary>A note of a sheet kept as a legacy comment shape (ShapeComment): its cell, its text and the text's runs.</summary>
    internal interface ICommentNote
    {
        CellRange5 CellPosition { get; }

        string Text { get; set; }

        System.Collections.Generic.IList<FontRun> Runs { get; set; }
    }
}

namespace GrapeCity.Documents.Excel.Drawing
{
    /// <summary>Finds the shapes and controls a drawing anchor of a sheet stands for (ShapeLocator).</summary>
    internal interface IShapeLocator
    {
    }
}

namespace GrapeCity.Documents.Excel.PDF
{
    /// <summary>A renderer of view-model items onto a graphics (ViewModelRenderer).</summary>
    internal interface IViewModelRenderer
    {
    }
}

namespace GrapeCity.Documents.Excel.Template
{
    /// <summary>A laid-out item of a template: the report node it shows (TemplateRegion).</summary>
    internal interface LayoutItem2
    {
        ReportNode Element { get; }
    }
}
