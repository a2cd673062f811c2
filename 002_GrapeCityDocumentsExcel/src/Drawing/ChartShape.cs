/*
 * Wraps a chart as a drawing shape: it reads a chart from a sheet's drawing anchor model, writes
 * one back, and copies charts between sheets. LoadFromModel picks the graphic frame, either the
 * anchor's own or the one inside its alternate-content choice, and LoadGraphicFrame builds the
 * Chart2 from it. BuildModel does the reverse through BuildGraphicFrame: chart types that
 * ChartConverter marks as ChartEx go into an alternate-content choice, and other types go into a
 * plain graphic frame. The chart, its animation model and a frame handed in through
 * OnFormulaLoaded are kept in fields so a later save can write them back. Copying to another sheet
 * serializes the chart, reloads it on the target, and rewrites series references that named the
 * source sheet.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using GrapeCity.Documents.Excel.AutoIo.Chart;
using GrapeCity.Documents.Excel.Drawing.OOModels;
using GrapeCity.Documents.Excel.Resources;
using SheetCellReference = GrapeCity.Documents.Excel.CellReference;

namespace GrapeCity.Documents.Excel.Drawing
{
    internal class ChartShape : Shape2
    {
        /// <summary>
        /// The chart model. It stays null for a shape made with the single-argument constructor
        /// until a model is loaded, and while it is null HasChart is false.
        /// </summary>
        private Chart2 chart;
        /// <summary>
        /// Taken from the graphic content's d member on load and written back as it is on save.
        /// </summary>
        private AnimationModel animation;
        /// <summary>
        /// The frame handed in through OnFormulaLoaded. SaveFormula builds from it, so that frame
        /// is reused or cloned instead of a new one being made.
        /// </summary>
        private GraphicFrame graphicFrame;

        /// <summary>
        /// Creates a shape with no chart. LoadFromModel or OnFormulaLoaded must run before any
        /// member that reads the chart, such as Fill or BuildModel.
        /// </summary>
        public ChartShape(IDrawingAnchor sheet)
            : base(sheet)
        {

        }

        public ChartShape(IDrawingAnchor sheet, string name, ChartType chartType, double left, double top, double width, double height)
            : base(sheet, name, left, top, width, height)
        {
            // Only negative sizes are rejected; a zero width or height is accepted.
            if (width < 0 || height < 0)
                throw new InvalidOperationException(LocalizedMessages.ExceptionShapeSize);

            this.chart = new Chart2(this, chartType);
        }

        public ChartShape(IDrawingAnchor sheet, Chart2 template, string name, ChartType chartType, double left, double top, double width, double height, bool flipV)
        : base(sheet, template, name, left, top, width, height, flipV)
        {
            // The template and flip setting go to the base; the chart itself is always created
            // fresh from chartType.
            this.chart = new Chart2(this, chartType);
        }

        public Chart2 Core
        {
            get { return this.chart; }
        }

        public AnimationModel Part
        {
            get { return this.animation; }
        }

        public override bool HasChart
        {
            get { return this.chart != null; }
        }

        /// <summary>
        /// Fill, Line and PictureFormat are those of the chart's plot area, so setting them on the
        /// shape changes the plot area.
        /// </summary>
        public override IFillFormat Fill
        {
            get { return this.chart.PlotArea.Format.Fill; }
        }

        public override ILineFormat Line
        {
            get { return this.chart.PlotArea.Format.Line; }
        }

        public override IPictureFormatCore PictureFormat
        {
            get { return ((ShapeFill)this.chart.PlotArea.Format.Fill).Picture; }
        }

        public override ShapeType Type
        {
            get { return ShapeType.Chart; }
        }

        public ShapeType Kind
        {
            get { return ShapeType.Chart; }
        }

        /// <summary>
        /// Uses the same ChartEx test that BuildModel uses to choose between the alternate-content
        /// form and the plain frame.
        /// </summary>
        public bool IsChartEx
        {
            get { return ChartConverter.IsChartExType(this.Core.ChartType); }
        }

        /// <summary>
        /// Returns a ChartShape on the host that has no chart. Callers that need the chart must
        /// load a model into it, as CloneForSheet does.
        /// </summary>
        public override Shape2 CopyTo(IDrawingHost host)
        {
            IDrawingAnchor sheet = (IDrawingAnchor)host;
            return new ChartShape(sheet);
        }

        protected override void ThrowIfNameTaken(string typeName)
        {
            // Throws with the word chart, the requested name and the sheet name when ay rejects
            // typeName.
            if (!ay(typeName))
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, LocalizedMessages.ExceptionInvalidArgumentDuplicateName, "chart", typeName, this.sheet.Name));
        }

        public override OOModels.DrawingAnchor BuildModel(DrawingContext2 context, bool reuse = true)
        {
            // The base builds the anchor's common parts; only the placement of the graphic frame
            // is decided here. The unused form is cleared, so an anchor reused from an earlier
            // save never carries both.
            OOModels.DrawingAnchor anchor = base.BuildModel(context, reuse);
            if (ChartConverter.IsChartExType(this.Core.ChartType))
            {
                if (anchor.GraphicFrame != null)
                    anchor.GraphicFrame = null;
                if (anchor.AlternateContent == null)
                    anchor.AlternateContent = new AlternateContentShape();
                if (anchor.AlternateContent.Choice == null)
                    anchor.AlternateContent.Choice = new AlternateChoice();

                // Funnel charts set the choice's Requires to cx2; every other ChartEx type sets
                // cx1.
                if (this.Core.ChartType == ChartType.Funnel)
                    anchor.AlternateContent.Choice.Requires = "cx2";
                else
                    anchor.AlternateContent.Choice.Requires = "cx1";

                // The choice's current frame is passed so that BuildGraphicFrame can reuse or
                // clone it.
                anchor.AlternateContent.Choice.GraphicFrame = this.BuildGraphicFrame(anchor.AlternateContent.Choice.GraphicFrame, context, reuse);
            }
            else
            {
                if (anchor.AlternateContent != null)
                    anchor.AlternateContent = null;
                anchor.GraphicFrame = this.BuildGraphicFrame(anchor.GraphicFrame, context, reuse);
            }

            // Client data is created only when the anchor has none.
            if (anchor.ClientData == null)
                anchor.ClientData = new ClientData();

            return anchor;
        }

        public override void LoadFromModel(OOModels.DrawingAnchor anchor, DrawingContext2 context)
        {
            base.LoadFromModel(anchor, context);
            // The ChartEx anchor test decides which frame is read, and also tells LoadGraphicFrame
            // to create a typed chart.
            if (ChartConverter.IsChartExAnchor(anchor))
            {
                this.LoadGraphicFrame(anchor.AlternateContent.Choice.GraphicFrame, context, true);
                return;
            }
            this.LoadGraphicFrame(anchor.GraphicFrame, context, false);
        }

        private void LoadGraphicFrame(GraphicFrame frame, DrawingContext2 context, bool isChartEx = false)
        {
            this.LoadNonVisualProperties(frame.NonVisualData.Properties);

            // The chart's type is read from its plot area; a missing graphic, data, content or
            // plot area gives ParseChartType a null type name rather than throwing here.
            ChartDocument document = frame.Graphic?.GraphicData?.Content?.e as ChartDocument;
            ChartType chartType = document?.Chart?.PlotArea != null ? ChartConverter.GetChartType(document.Chart.PlotArea) : ChartConverter.ParseChartType(null);
            // A ChartEx type, or a frame from a ChartEx anchor, creates the chart with its type.
            // Other charts are created without a type before the document is loaded into them.
            if (isChartEx || ChartConverter.IsChartExType(chartType))
                this.chart = new Chart2(this, chartType);
            else
                this.chart = new Chart2(this);

            // Inside a group, frame offsets are in the group's child coordinate space, so they are
            // mapped to sheet points by the group size in EMU over the child extents. For example,
            // a group 100 pt wide (1,270,000 EMU) with child extents of 2,540,000 gives
            // ChildScaleX 0.5. A frame X of 508,000 with child offset 0 then maps to 254,000 EMU,
            // which is 20 pt, plus the group's Left.
            if (ParentGroup != null)
            {
                this.ChildScaleX = (double)FontMetrics.PointsToEmu(this.ParentShapeGroup.Width) / (double)this.ParentShapeGroup.IsTextBoxShape.b.n.ChildExtents.Width;
                this.ChildScaleY = (double)FontMetrics.PointsToEmu(this.ParentShapeGroup.Height) / (double)this.ParentShapeGroup.IsTextBoxShape.b.n.ChildExtents.Height;
                if (frame.Transform.Offset != null)
                {
                    Left = FontMetrics.EmuToPoints((long)((frame.Transform.Offset.X - this.ParentShapeGroup.IsTextBoxShape.b.n.ChildOffset.X) * this.ChildScaleX)) + this.ParentShapeGroup.Left;
                    Top = FontMetrics.EmuToPoints((long)((frame.Transform.Offset.Y - this.ParentShapeGroup.IsTextBoxShape.b.n.ChildOffset.Y) * this.ChildScaleY)) + this.ParentShapeGroup.Top;
                }
                // Size is read from the frame's extents only for shapes inside a group.
                this.LoadSize(frame.Transform.Extents);
            }

            // The chart content is read from the same graphic data that chartType was detected
            // from.
            this.chart.LoadFromModel(frame.Graphic.GraphicData.Content.e as ChartDocument, context);
            this.animation = frame.Graphic.GraphicData.Content.d;
        }

        private GraphicFrame BuildGraphicFrame(GraphicFrame source, DrawingContext2 context, bool reuse = true)
        {
            // With reuse the source frame is edited in place. Otherwise a clone is edited, so the
            // source model stays as it was.
            GraphicFrame frame = null;
            if (source != null)
                frame = reuse ? source : source.Clone();
            else
                frame = new GraphicFrame();

            if (frame.NonVisualData == null)
                frame.NonVisualData = new GraphicFrameNonVisualData();

            ShapeNonVisualProps properties = null;
            if (source != null && source.NonVisualData != null && source.NonVisualData.Properties != null)
                properties = reuse ? source.NonVisualData.Properties : source.NonVisualData.Properties.Clone();
            else
                properties = new ShapeNonVisualProps();

            // Non-visual properties are saved first, and then their name is overwritten with the
            // chart container's name.
            frame.NonVisualData.Properties = this.SaveNonVisualProperties(properties);
            frame.NonVisualData.Properties.Name = this.chart.Container.Name;
            if (frame.NonVisualData.FrameProperties == null)
                frame.NonVisualData.FrameProperties = new GraphicFrameProperties();

            frame.Transform = this.SaveTransform();
            // The graphic is replaced on every call, so its content is always new and is filled
            // only from the chart and the kept animation.
            frame.Graphic = new ShapeTextBody();
            frame.Graphic.GraphicData = new GraphicData();
            frame.Graphic.GraphicData.Uri = "http://schemas.openxmlformats.org/drawingml/2006/chart";
            if (frame.Graphic.GraphicData.Content == null)
                frame.Graphic.GraphicData.Content = new fst();

            frame.Graphic.GraphicData.Content.e = this.chart.ToModel(context, reuse);
            frame.Graphic.GraphicData.Content.d = this.animation;
            return frame;
        }

        internal override void OnFormulaLoaded(OOModels.GroupNode data, DrawingContext2 context)
        {
            // Keeps the frame and loads it as a non-ChartEx frame. SaveFormula later builds from
            // this same frame.
            this.graphicFrame = data as GraphicFrame;
            this.LoadGraphicFrame(this.graphicFrame, context, false);
        }

        internal override OOModels.GroupNode SaveFormula(DrawingContext2 context, bool reuse = true)
        {
            return this.BuildGraphicFrame(this.graphicFrame, context, reuse);
        }

        internal override Shape2 CreateCopy(IDrawingHost host, bool keepName = false, int rowOffset = 0, int columnOffset = 0)
        {
            IDrawingAnchor sheet = (IDrawingAnchor)host;
            return new ChartShape(sheet);
        }

        internal override Shape2 CloneForSheet(IDrawingHost host)
        {
            // Copies by round trip. The chart is written with reuse false so the source's models
            // stay unchanged, then loaded into a new shape in the target workbook. Finally its
            // series references are pointed at the target sheet.
            IDrawingAnchor target = (IDrawingAnchor)host;
            ChartShape copy = new ChartShape(target);
            OOModels.DrawingAnchor model = this.BuildModel(this.Sheet.Workbook, false);
            copy.LoadFromModel(model, target.Workbook);
            this.UpdateSheetReferences(copy, target);
            return copy;
        }

        internal override void OnCopied()
        {
            // Gives a copied chart a generated name only when its name is already used in the
            // sheet's shapes. A missing collection or a free name leaves the name unchanged.
            ShapeCollection shapes = this.sheet.Shapes;
            if (shapes == null)
                return;
            if (shapes.FindShapeByName(this.Name) == null)
                return;
            this.SetName(shapes.GenerateChartName());
        }

        private void UpdateSheetReferences(ChartShape copy, IDrawingAnchor target)
        {
            // For each series in the copy, references to the source sheet's name are switched to
            // the target's, and a formula is rewritten only when a reference in it changed. For
            // example, copying from Sheet1 to Sheet3 turns Sheet1!B2:B5 into Sheet3!B2:B5 and
            // resets the values formula, while a reference to another sheet is left alone.
            string oldName = this.Sheet.Name;
            string newName = target.Name;

            foreach (SeriesFormulas series in copy.chart.SeriesCollection.Items)
            {
                if (series.NameReference.HasValue)
                {
                    // NameReference is a nullable struct, so the value is edited on a local copy
                    // and then assigned back.
                    SheetCellReference reference = series.NameReference.Value;
                    bool changed = RenameSheet(ref reference, oldName, newName);
                    series.NameReference = reference;
                    if (changed)
                        series.SetNameFormula(reference.ToR1C1String(null, null), true);
                }

                if (series.ValueReferences != null && RenameSheets(series.ValueReferences, oldName, newName))
                    series.SetValuesFormula(ChartConverter.FormatReferences(series.ValueReferences, true), true);

                if (series.CategoryReferences != null && RenameSheets(series.CategoryReferences, oldName, newName))
                    series.SetCategoriesFormula(ChartConverter.FormatReferences(series.CategoryReferences, true), true);

                if (series.BubbleSizeReferences != null && RenameSheets(series.BubbleSizeReferences, oldName, newName))
                    series.SetBubbleSizesFormula(ChartConverter.FormatReferences(series.BubbleSizeReferences, true), true);
            }
        }

        /// <summary>
        /// Each element is written back because it is a struct edited through a local. The method
        /// returns true if any reference changed.
        /// </summary>
        private static bool RenameSheets(IList<SheetCellReference> references, string oldName, string newName)
        {
            bool changed = false;
            for (int i = 0; i < references.Count; i++)
            {
                SheetCellReference reference = references[i];
                if (RenameSheet(ref reference, oldName, newName))
                    changed = true;
                references[i] = reference;
            }
            return changed;
        }

        /// <summary>
        /// Checks both the first and the last sheet of a reference, so a 3-D range that ends on the
        /// source sheet is renamed too.
        /// </summary>
        private static bool RenameSheet(ref SheetCellReference reference, string oldName, string newName)
        {
            bool changed = false;
            if (reference.SheetName == oldName)
            {
                reference.SheetName = newName;
                changed = true;
            }
            if (reference.LastSheetName == oldName)
            {
                reference.LastSheetName = newName;
                changed = true;
            }
            return changed;
        }
    }
}
