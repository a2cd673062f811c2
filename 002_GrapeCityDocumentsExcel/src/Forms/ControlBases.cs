using System.Collections.Generic;
using GrapeCity.Documents.Excel.Drawing;
using GrapeCity.Documents.Excel.Forms;

namespace GrapeCity.Documents.Excel.Forms
{
    /// <summary>
    /// Builds the parts a form control of one kind is saved as (its shape, control properties,
    /// control part and legacy VML shape) and its names, in the workbook's culture (b).
    /// </summary>
    internal abstract class ControlPeer
    {
        /// <summary>The culture the names and fonts are chosen for.</summary>
        protected readonly LocaleSettings Locale;

        protected ControlPeer(LocaleSettings locale)
        {
            this.Locale = locale;
        }

        public abstract Drawing.OOModels.ShapeBody BuildShapeModel(DrawingBounds bounds);

        public abstract FormControlState CreateControlProperties(DrawingBounds bounds);

        public abstract ChartItem CreateControlPart(DrawingBounds bounds);

        public abstract VmlShape CreateVmlShapeModel(DrawingBounds bounds);

        /// <summary>The name new controls of this kind are numbered from.</summary>
        public abstract string GetDefaultName();

        public abstract string GetDisplayName();

        protected abstract string GetFontName();

        protected abstract string GetLocalizedName();

        protected abstract string GetObjectType();
    }
}

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A sheet's form controls as the reader and the control collection keep them in step with
    /// their shapes (ShapeControlSyncer): the bindings of controls to shapes and the controls read,
    /// by relation id. Another version names them FormControls, Controls and ControlsById.
    /// </summary>
    internal interface ControlSyncBase
    {
        List<FormContextBinding> ControlEntries { get; }

        List<FormControlState> ControlList { get; }

        Dictionary<string, FormControlState> ControlsByName { get; }

        void AddControl(FormContextBinding binding);

        void RemoveControl(FormContextBinding binding);

        IEnumerable<FormContextBinding> FormControls => this.ControlEntries;

        List<FormControlState> Controls => this.ControlList;

        Dictionary<string, FormControlState> ControlsById => this.ControlsByName;

        void AddFormControl(FormContextBinding binding) => this.AddControl(binding);

        void RemoveFormControl(FormContextBinding binding) => this.RemoveControl(binding);
    }

    /// <summary>The pivot caches of a workbook as the pivot code reaches them (TableManager).</summary>
    internal interface TableManagerBase
    {
        IList<PivotTable2> Tables { get; }

        void RemoveUnboundTable(PivotTable2 table);
    }
}
