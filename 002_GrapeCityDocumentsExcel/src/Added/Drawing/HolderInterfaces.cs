using GrapeCity.Documents.Excel.Drawing;

namespace GrapeCity.Documents.Excel
{
    /// <summary>The holder of a sheet's slicers as the slicer code sees it (ShapeHolder).</summary>
    internal interface etw : IShapeOwner
    {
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

    /// <summary>The holder of a sheet's table slicers (TableSlicerHolder); another version names the list qj.</summary>
    internal interface etx
    {
        ShapeList TableSlicers { get; }

        ShapeList qj => this.TableSlicers;
    }

    /// <summary>A note of a sheet kept as a legacy comment shape (ShapeComment).</summary>
    internal interface azq
    {
    }
}

namespace GrapeCity.Documents.Excel.Drawing
{
    /// <summary>Finds the shapes and controls a drawing anchor of a sheet stands for (ShapeLocator).</summary>
    internal interface ezb
    {
    }
}

namespace GrapeCity.Documents.Excel.PDF
{
    /// <summary>A renderer of view-model items onto a graphics (ViewModelRenderer).</summary>
    internal interface ckv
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
