/*
 * Builds the render model for a radio-button group. Populate fills the shared settings on a clo,
 * then the kind and the bwm's y, a, b and c are copied in. The model becomes the only child of a
 * new group stored as fq_.
 */
using GrapeCity.Documents.Text;

namespace GrapeCity.Documents.Excel.ViewModel
{
    internal class RadioButtonGroupFormControl : FormControlBase
    {
        public RadioButtonGroupFormControl(bwm formObj, CellContext context, PageSettings pageSettings) : base(formObj, context, pageSettings)
        {
            this.radioGroup = formObj;
        }

        protected override void RenderCellShapes()
        {
            DeferredTransform model = new DeferredTransform();
            clo radioButtonGroupModel = new clo();
            this.Populate(radioButtonGroupModel, model);
            radioButtonGroupModel.ba = FormFieldKind.RadioButtonGroup;
            radioButtonGroupModel.av = this.radioGroup.y;
            radioButtonGroupModel.di = this.radioGroup.a;
            radioButtonGroupModel.dj = this.radioGroup.b;
            radioButtonGroupModel.dk = this.radioGroup.c;
            model.Children.Add(radioButtonGroupModel);
            this.fq_ = model;
        }

        private readonly bwm radioGroup;
    }
}
