/*
 * Builds the render model for a check box. Populate fills a CheckBoxControl, which is tagged with
 * the CheckBox kind and given al, am and bh from the bwg. The control is then added as the only
 * child of a new group that becomes fq_.
 */
using GrapeCity.Documents.Text;

namespace GrapeCity.Documents.Excel.ViewModel
{
    internal class CheckBoxFormControl : FormControlBase
    {
        public CheckBoxFormControl(bwg formObj, CellContext context, PageSettings pageSettings) : base(formObj, context, pageSettings)
        {
            this.checkBox = formObj;
        }

        protected override void RenderCellShapes()
        {
            DeferredTransform model = new DeferredTransform();
            CheckBoxControl checkBoxModel = new CheckBoxControl();
            this.Populate(checkBoxModel, model);
            checkBoxModel.ba = FormFieldKind.CheckBox;
            checkBoxModel.al = this.checkBox.s;
            checkBoxModel.am = this.checkBox.r;
            checkBoxModel.bh = this.checkBox.a;
            model.Children.Add(checkBoxModel);
            this.fq_ = model;
        }

        private readonly bwg checkBox;
    }
}
