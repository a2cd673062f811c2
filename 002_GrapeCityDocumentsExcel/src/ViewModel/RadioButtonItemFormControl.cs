/*
 * Builds the render model for one radio-button item from a bwl, copying its a and b. It copies y,
 * a, b and c from the bwl's c only when c is not null; otherwise dm, dn, dp and dq keep the clp's
 * own defaults.
 */
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Text;


namespace GrapeCity.Documents.Excel.ViewModel
{
    internal class RadioButtonItemFormControl : FormControlBase
    {
        public RadioButtonItemFormControl(bwl formObj, CellContext context, PageSettings pageSettings) : base(formObj, context, pageSettings)
        {
            this.radioButton = formObj;
        }

        protected override void RenderCellShapes()
        {
            DeferredTransform model = new DeferredTransform();
            clp radioButtonItemModel = new clp();
            this.Populate(radioButtonItemModel, model);
            radioButtonItemModel.ba = FormFieldKind.RadioButtonItem;
            radioButtonItemModel.dl = this.radioButton.a;
            radioButtonItemModel.bh = this.radioButton.b;
            if (this.radioButton.c != null)
            {
                radioButtonItemModel.dm = this.radioButton.c.y;
                radioButtonItemModel.dn = this.radioButton.c.a;
                radioButtonItemModel.dp = this.radioButton.c.b;
                radioButtonItemModel.dq = this.radioButton.c.c;
            }

            model.Children.Add(radioButtonItemModel);
            this.fq_ = model;
        }

        private readonly bwl radioButton;
    }
}
