using GrapeCity.Documents.Excel.Drawing;

namespace GrapeCity.Documents.Excel.Forms
{
    /// <summary>
    /// The builder behind a form control kind (ControlBase.CreateRenderer): it makes the four
    /// parts a new control is stored in — the DrawingML shape, the legacy VML shape, the control
    /// properties (ctrlProp) and the chart item of the drawing — and names the control in the
    /// workbook's culture.
    /// </summary>
    internal abstract class ControlPeer
    {
        /// <summary>The culture of the workbook the control is made for.</summary>
        protected readonly LocaleSettings b;

        protected ControlPeer(LocaleSettings locale)
        {
            this.b = locale;
        }

        /// <summary>The DrawingML shape (xdr:sp) of a new control at the given bounds.</summary>
        public abstract Shape2 BuildShapeModel(DrawingBounds bounds);

        /// <summary>The control properties (formControlPr) of a new control.</summary>
        public abstract FormControlState CreateControlProperties(DrawingBounds bounds);

        /// <summary>The drawing's item for a new control, named after the default name.</summary>
        public abstract ChartItem CreateControlPart(DrawingBounds bounds);

        /// <summary>The legacy VML shape of a new control, whose id the DrawingML shape refers to.</summary>
        public abstract VmlShape CreateVmlShapeModel(DrawingBounds bounds);

        /// <summary>The font of the control's text in the workbook's culture.</summary>
        protected abstract string GetFontName();

        /// <summary>The invariant name new controls are named after ("Spinner 3").</summary>
        public abstract string GetDefaultName();

        /// <summary>The name shown to users in the workbook's culture.</summary>
        protected abstract string GetLocalizedName();

        /// <summary>The VML object type (x:ClientData ObjectType, e.g. "Spin").</summary>
        protected abstract string GetObjectType();

        /// <summary>The kind's name as the user interface shows it.</summary>
        public abstract string GetDisplayName();
    }
}
