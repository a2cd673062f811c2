
using System;
using GrapeCity.Documents.Excel.Drawing.OOModels;

namespace GrapeCity.Documents.Excel.Drawing
{
    /// <summary>
    /// The format of a chart element (IChartFormat): its fill, its line and, for the chart's plot
    /// area, its 3-D view. It is loaded from and written to the element's shape properties in the
    /// chart part (spPr, the same AxisStyle a shape's spPr is) the way a shape's format is: one fill
    /// kind, the line, the 3-D scene and shape. A series gives the automatic colours of its fill and
    /// its line (the theme accent of its index) as factories, which the colours fall back to while
    /// no colour is set. A format can stand under a parent format (Parent) and take what it does not
    /// set from it.
    /// </summary>
    internal class ChartFillFormat : IChartFormat
    {
        private readonly Chart2 chart;

        private readonly Func<ColorFill> fillColor;

        private readonly Func<ColorFill> lineColor;

        private ChartFillFormat parent;

        private ExtendedFillFormat fill;

        private LineFormat line;

        private ChartThreeDFormat threeD;

        /// <summary>The shape properties the format was loaded from (written back with the changes).</summary>
        private AxisStyle stored;

        /// <param name="chart">The chart the element belongs to (the host of the colours' theme).</param>
        /// <param name="parent">The format this one inherits from, or null.</param>
        /// <param name="fillColor">The automatic colour of the fill, or null for none.</param>
        /// <param name="lineColor">The automatic colour of the line, or null for none.</param>
        /// <param name="defaults">Shape properties the element starts from, or null.</param>
        public ChartFillFormat(Chart2 chart, ChartFillFormat parent, Func<ColorFill> fillColor, Func<ColorFill> lineColor, AxisStyle defaults)
        {
            this.chart = chart;
            this.parent = parent;
            this.fillColor = fillColor;
            this.lineColor = lineColor;
            if (defaults != null)
            {
                this.LoadFromModel(defaults, null);
            }
        }

        /// <summary>The chart the element belongs to.</summary>
        public Chart2 Chart => this.chart;

        /// <summary>The parent format, or null; the fill and line follow it.</summary>
        public ChartFillFormat Parent
        {
            get
            {
                return this.parent;
            }
            set
            {
                this.parent = value;
                if (this.fill != null)
                {
                    this.fill.Parent = value?.Fill;
                }
                if (this.line != null)
                {
                    this.line.Parent = value?.Line;
                }
            }
        }

        /// <summary>The element's fill.</summary>
        public ExtendedFillFormat Fill
        {
            get
            {
                if (this.fill == null)
                {
                    this.fill = new ExtendedFillFormat(this.chart, this.parent?.Fill, null, null);
                    if (this.fillColor != null)
                    {
                        ((ColorFill)this.fill.Color).DefaultColorSource = this.fillColor;
                    }
                }
                return this.fill;
            }
        }

        /// <summary>The element's line.</summary>
        public LineFormat Line
        {
            get
            {
                if (this.line == null)
                {
                    this.line = new LineFormat(this.chart, this.parent?.Line, null);
                    if (this.lineColor != null)
                    {
                        this.line.u.DefaultColorSource = this.lineColor;
                    }
                }
                return this.line;
            }
        }

        IFillFormat IChartFormat.Fill => this.Fill;

        ILineFormat IChartFormat.Line => this.Line;

        /// <summary>The 3-D view and the 3-D scene and shape of the element (the plot area's).</summary>
        public ChartThreeDFormat ThreeD
        {
            get
            {
                if (this.threeD == null)
                {
                    this.threeD = new ChartThreeDFormat();
                }
                return this.threeD;
            }
        }

        /// <summary>Whether the fill, the line or the 3-D format changed (with inclParent, also the parent's).</summary>
        public bool IsSet(bool inclParent = false)
        {
            if (this.fill != null && this.fill.IsSet(inclParent))
            {
                return true;
            }
            if (this.line != null && this.line.IsSet(inclParent))
            {
                return true;
            }
            if (this.threeD != null && this.threeD.HasChanges)
            {
                return true;
            }
            return inclParent && this.parent != null && this.parent.IsSet(true);
        }

        /// <summary>
        /// Takes the fill, line and 3-D parts of another format (sharing them); with null the format
        /// drops its own and is back at its defaults.
        /// </summary>
        public void ShareFrom(ChartFillFormat other)
        {
            this.stored = other?.stored;
            this.fill = other?.fill;
            this.line = other?.line;
            this.threeD = other?.threeD;
        }

        /// <summary>
        /// Loads the element's shape properties: the first fill kind present (solid, group,
        /// gradient, pattern, picture; no fill makes a solid fill without colour), the line and the
        /// 3-D scene and shape. Null leaves the format at its defaults.
        /// </summary>
        public void LoadFromModel(AxisStyle model, DrawingContext2 context)
        {
            this.stored = model;
            this.fill = null;
            this.line = null;
            if (model == null)
            {
                return;
            }
            if (model.u != null)
            {
                this.Fill.LoadFromModel(model.u, context);
            }
            else if (model.x != null)
            {
                this.Fill.LoadFromModel(model.x, context);
            }
            else if (model.w != null)
            {
                this.Fill.LoadFromModel(model.w, context);
            }
            else if (model.v != null)
            {
                this.Fill.LoadFromModel(model.v, context);
            }
            else if (model.afw != null)
            {
                this.Fill.LoadFromModel(model.afw, context);
            }
            else if (model.t != null)
            {
                this.Fill.Color.ColorType = SolidColorType.None;
                this.Fill.Type = FillType.Solid;
            }
            if (model.y != null)
            {
                this.Line.LoadFromModel(model.y, context);
            }
            if (model.ab != null || model.ac != null)
            {
                this.ThreeD.Scene = model.ab;
                this.ThreeD.Shape3D = model.ac;
            }
        }

        /// <summary>
        /// The element's shape properties: the loaded ones (or a copy, without reuse) with the
        /// changed fill and line written over them; a hidden fill or line is written as no fill.
        /// </summary>
        public AxisStyle ToModel(DrawingContext2 context, bool reuse = true)
        {
            AxisStyle model = (this.stored != null) ? (reuse ? this.stored : this.stored.Clone()) : new AxisStyle();
            if (this.fill != null && this.fill.IsSet(true))
            {
                model.u = null;
                model.x = null;
                model.w = null;
                model.v = null;
                model.afw = null;
                model.t = null;
                ShapeFillBase fillModel = this.fill.ToModel(context, reuse);
                if (!this.fill.Visible || fillModel is AxisLineFormat)
                {
                    model.t = new AxisLineFormat();
                }
                else if (fillModel is ColorReference)
                {
                    model.u = (ColorReference)fillModel;
                }
                else if (fillModel is GradientFillModel)
                {
                    model.w = (GradientFillModel)fillModel;
                }
                else if (fillModel is GradientFillProperties gradient)
                {
                    model.v = gradient;
                }
                else if (fillModel is BlipFill)
                {
                    model.afw = (BlipFill)fillModel;
                }
                else if (fillModel is GroupFill)
                {
                    model.x = new GroupFill();
                }
            }
            if (this.line != null && this.line.IsSet(true))
            {
                AxisStyleSettings lineModel = this.line.ToModel(context, reuse);
                model.y = this.line.Visible ? lineModel : new AxisStyleSettings { q = new AxisLineFormat() };
            }
            if (this.threeD != null)
            {
                model.ab = this.threeD.Scene;
                model.ac = this.threeD.Shape3D;
            }
            return model;
        }

        /// <summary>The shape properties under the name the series' formats call it by.</summary>
        public AxisStyle BuildModel(DrawingContext2 context, bool reuse = true)
        {
            return this.ToModel(context, reuse);
        }
    }

    /// <summary>
    /// The 3-D format of a chart (its plot area's): the 3-D view of the chart part (c:view3D:
    /// rotations, perspective, height and depth as percents of the width, right-angle axes) and the
    /// 3-D scene and shape of its shape properties. The defaults are those of a new 3-D chart:
    /// 15 degrees up, 20 around, perspective 30, height and depth 100 percent.
    /// </summary>
    internal class ChartThreeDFormat : IThreeDFormat
    {
        private double rotationX = 15;

        private double rotationY = 20;

        private int perspective = 30;

        private int depthPercent = 100;

        private int heightPercent = 100;

        private bool rightAngleAxes = true;

        private bool isDepthAxisEnabled;

        private bool visible = true;

        private View3D stored;

        /// <summary>Whether a setting was changed or loaded.</summary>
        public bool HasChanges { get; private set; }

        /// <summary>The 3-D scene of the element's shape properties (a:scene3d).</summary>
        public Scene3D Scene { get; set; }

        /// <summary>The 3-D shape of the element's shape properties (a:sp3d).</summary>
        public Shape3D Shape3D { get; set; }

        public bool Visible
        {
            get { return this.visible; }
            set { this.visible = value; this.HasChanges = true; }
        }

        /// <summary>The rotation about the horizontal axis in degrees (-90 to 90).</summary>
        public double RotationX
        {
            get { return this.rotationX; }
            set { this.rotationX = Math.Max(-90, Math.Min(90, value)); this.HasChanges = true; }
        }

        /// <summary>The rotation about the vertical axis in degrees (0 to 360).</summary>
        public double RotationY
        {
            get { return this.rotationY; }
            set { this.rotationY = ((value % 360) + 360) % 360; this.HasChanges = true; }
        }

        /// <summary>The perspective in degrees (0 to 240).</summary>
        public int Perspective
        {
            get { return this.perspective; }
            set { this.perspective = Math.Max(0, Math.Min(240, value)); this.HasChanges = true; }
        }

        /// <summary>The depth of the chart as a percent of its width (20 to 2000).</summary>
        public int DepthPercent
        {
            get { return this.depthPercent; }
            set { this.depthPercent = Math.Max(20, Math.Min(2000, value)); this.HasChanges = true; }
        }

        /// <summary>The height of the chart as a percent of its width (5 to 500).</summary>
        public int HeightPercent
        {
            get { return this.heightPercent; }
            set { this.heightPercent = Math.Max(5, Math.Min(500, value)); this.HasChanges = true; }
        }

        /// <summary>Whether the axes stand at right angles (no perspective).</summary>
        public bool RightAngleAxes
        {
            get { return this.rightAngleAxes; }
            set { this.rightAngleAxes = value; this.HasChanges = true; }
        }

        /// <summary>Whether the chart has a depth (series) axis.</summary>
        public bool IsDepthAxisEnabled
        {
            get { return this.isDepthAxisEnabled; }
            set { this.isDepthAxisEnabled = value; this.HasChanges = true; }
        }

        /// <summary>Takes the 3-D view and the scene and shape of the chart part.</summary>
        public void LoadFromModel(ThreeDModelInfo info, DrawingContext2 context)
        {
            if (info == null)
            {
                return;
            }
            this.stored = info.View;
            this.Scene = info.Scene;
            this.Shape3D = info.Shape3D;
            View3D view = info.View;
            if (view != null)
            {
                if (view.h != null)
                {
                    this.rotationX = view.h.b;
                }
                if (view.j != null)
                {
                    this.rotationY = view.j.b;
                }
                if (view.i != null)
                {
                    this.heightPercent = view.i.b;
                }
                if (view.k != null)
                {
                    this.depthPercent = view.k.b;
                }
                if (view.m != null)
                {
                    this.perspective = view.m.b;
                }
                if (view.l != null)
                {
                    this.rightAngleAxes = view.l.c;
                }
            }
            this.HasChanges = true;
        }

        /// <summary>The 3-D view (the loaded one, or a copy without reuse, with the settings written over it) with the scene and shape.</summary>
        public ThreeDModelInfo ToModel(DrawingContext2 context, bool reuse = true)
        {
            View3D view = (this.stored != null && reuse) ? this.stored : new View3D { n = this.stored?.n };
            view.h = new RotationXElement { b = (sbyte)Math.Round(this.rotationX) };
            view.j = new RotationYElement { b = (ushort)Math.Round(this.rotationY) };
            view.i = new HeightPercentElement { b = (ushort)this.heightPercent };
            view.k = new DepthPercentElement { b = (ushort)this.depthPercent };
            view.m = new PerspectiveElement { b = (byte)this.perspective };
            view.l = new BooleanValue { c = this.rightAngleAxes };
            return new ThreeDModelInfo
            {
                View = view,
                Scene = this.Scene,
                Shape3D = this.Shape3D
            };
        }
    }

    /// <summary>The 3-D parts of a chart part the chart's 3-D format reads and writes together.</summary>
    internal class ThreeDModelInfo
    {
        /// <summary>The chart's 3-D view (c:view3D).</summary>
        public View3D View { get; set; }

        /// <summary>The 3-D scene of the chart space's shape properties.</summary>
        public Scene3D Scene { get; set; }

        /// <summary>The 3-D shape of the chart space's shape properties.</summary>
        public Shape3D Shape3D { get; set; }
    }
}
