using System.Collections.Generic;
using GrapeCity.Documents.Excel.Drawing;
using GrapeCity.Documents.Excel.Forms;

namespace GrapeCity.Documents.Excel.Drawing
{
    /// <summary>
    /// A sheet's legacy drawing and form controls as the part readers and writers reach them (the
    /// letters of another version; IDrawingSheet gives them names): the VML drawing of its comments
    /// and controls (bz), its x14 controls (cb), the control states read from the control property
    /// parts (Controls) and the same by relationship id (ControlsById, cc), and the control property
    /// records (ce).
    /// </summary>
    internal interface ISheetControlParts : IDrawingExtents
    {
        DrawingData bz { get; set; }

        SheetControlList cb { get; set; }

        List<FormControlState> Controls { get; }

        Dictionary<string, FormControlState> ControlsById { get; }

        Dictionary<string, FormControlState> cc { get; }

        List<ControlProperties> ce { get; }

        /// <summary>Binds the form controls read with the sheet at the end of its load.</summary>
        void BindFormControls();
    }
}

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The drawing sheet of a worksheet (Worksheet2.Extents): the VML drawing of its comments and
    /// controls, its drawing anchors (the sheet's drawing layer), its x14 controls, its form control
    /// states by order, by relationship id and by name, and the control property records of its
    /// controls (a control's properties go there when the control is added and leave when it is
    /// deleted).
    /// </summary>
    internal sealed class WorksheetDrawingSheet : IDrawingSheet
    {
        private readonly Worksheet2 sheet;
        private readonly List<FormControlState> controls = new List<FormControlState>();
        private readonly Dictionary<string, FormControlState> controlsById = new Dictionary<string, FormControlState>();
        private readonly Dictionary<string, FormControlState> controlsByName = new Dictionary<string, FormControlState>();
        private readonly List<ControlProperties> history = new List<ControlProperties>();

        public WorksheetDrawingSheet(Worksheet2 sheet)
        {
            this.sheet = sheet;
        }

        /// <summary>The VML drawing of the sheet's comments and controls, or null.</summary>
        public DrawingData DrawingContext { get; set; }

        public DrawingData bz
        {
            get { return this.DrawingContext; }
            set { this.DrawingContext = value; }
        }

        /// <summary>The anchors of the sheet's drawing part (the sheet's drawing layer); setting replaces them.</summary>
        public IList<Drawing.OOModels.DrawingAnchor> DrawingObjects
        {
            get { return this.sheet.Pictures.Anchors; }
            set
            {
                IList<Drawing.OOModels.DrawingAnchor> anchors = this.sheet.Pictures.Anchors;
                if (ReferenceEquals(anchors, value))
                {
                    return;
                }
                anchors.Clear();
                if (value != null)
                {
                    foreach (Drawing.OOModels.DrawingAnchor anchor in value)
                    {
                        anchors.Add(anchor);
                    }
                }
            }
        }

        /// <summary>The sheet's x14 controls (mc:AlternateContent of x14:controls), or null.</summary>
        public SheetControlList DrawingOptions { get; set; }

        public SheetControlList cb
        {
            get { return this.DrawingOptions; }
            set { this.DrawingOptions = value; }
        }

        public List<FormControlState> FormControls
        {
            get { return this.controls; }
        }

        public List<FormControlState> Controls
        {
            get { return this.controls; }
        }

        public Dictionary<string, FormControlState> ControlsById
        {
            get { return this.controlsById; }
        }

        public Dictionary<string, FormControlState> cc
        {
            get { return this.controlsById; }
        }

        public Dictionary<string, FormControlState> FormControlsByName
        {
            get { return this.controlsByName; }
        }

        public List<ControlProperties> FormControlsHistory
        {
            get { return this.history; }
        }

        public List<ControlProperties> ce
        {
            get { return this.history; }
        }

        public void AddControl(ControlProperties properties)
        {
            if (properties != null && !this.history.Contains(properties))
            {
                this.history.Add(properties);
            }
        }

        public void RemoveControl(ControlProperties properties)
        {
            this.history.Remove(properties);
        }

        /// <summary>
        /// The end of a sheet's load (BindFormControls): binds the form controls read from the sheet's parts. Each
        /// x14 control entry (DrawingOptions) whose control properties part was read (ControlsById,
        /// by the entry's relationship id) becomes a control record (FormControlsHistory) with the
        /// drawing anchor whose shape has the entry's shape id and the legacy VML shape of that id
        /// ("_x0000_s" and the id); its state is listed in FormControls, and in FormControlsByName
        /// under the entry's name. An entry whose part or shape is missing is left out. Records bound
        /// before are kept.
        /// </summary>
        public void BindFormControls()
        {
            if (this.DrawingOptions == null)
            {
                return;
            }
            foreach (SheetControl entry in this.DrawingOptions)
            {
                FormControlState state;
                if (entry == null || entry.RelationshipId == null || !this.controlsById.TryGetValue(entry.RelationshipId, out state))
                {
                    continue;
                }
                Drawing.OOModels.DrawingAnchor anchor = FindAnchor(this.DrawingObjects, entry.f);
                if (anchor == null)
                {
                    continue;
                }
                entry.ShapeFound = true;
                CommentShape clientShape = FindControlShape(this.DrawingContext, "_x0000_s" + entry.f.ToString(System.Globalization.CultureInfo.InvariantCulture));
                ControlProperties record = new ControlProperties(anchor, state, clientShape, entry);
                if (!this.history.Contains(record))
                {
                    this.history.Add(record);
                }
                if (!this.controls.Contains(state))
                {
                    this.controls.Add(state);
                }
                if (!string.IsNullOrEmpty(entry.h))
                {
                    this.controlsByName[entry.h] = state;
                }
            }
        }

        /// <summary>The anchor whose shape (directly, or in the anchor its alternate content chooses) has the id.</summary>
        private static Drawing.OOModels.DrawingAnchor FindAnchor(IList<Drawing.OOModels.DrawingAnchor> anchors, int shapeId)
        {
            if (anchors == null)
            {
                return null;
            }
            foreach (Drawing.OOModels.DrawingAnchor anchor in anchors)
            {
                if (anchor?.Shape?.k?.c != null && anchor.Shape.k.c.m == shapeId)
                {
                    return anchor;
                }
                Drawing.OOModels.DrawingAnchor chosen = anchor?.w?.a?.j;
                if (chosen?.Shape?.k?.c != null && chosen.Shape.k.c.m == shapeId)
                {
                    return chosen;
                }
            }
            return null;
        }

        /// <summary>The legacy VML shape of a control layer with the id, or null.</summary>
        private static CommentShape FindControlShape(DrawingData drawing, string id)
        {
            if (drawing == null)
            {
                return null;
            }
            foreach (DrawingLayer layer in drawing.e)
            {
                if (layer != null && layer.g == DrawingKind.ControlVmlDrawing)
                {
                    CommentShape shape = layer.FindById(id);
                    if (shape != null)
                    {
                        return shape;
                    }
                }
            }
            return null;
        }

        /// <summary>Drops the sheet's form controls: their states and their property records.</summary>
        public void ClearControls()
        {
            this.controls.Clear();
            this.controlsById.Clear();
            this.controlsByName.Clear();
            this.history.Clear();
        }
    }
}
