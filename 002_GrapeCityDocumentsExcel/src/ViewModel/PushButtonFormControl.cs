/*
 * Builds the push-button render model. Populate fills the shared settings on a clq. The clq then
 * gets its kind, the bwn's a, and eleven values read from the nested b and its j, k and l members.
 * The model is wrapped in a new group stored in fq_.
 */
using GrapeCity.Documents.Text;

namespace GrapeCity.Documents.Excel.ViewModel
{
    internal class PushButtonFormControl : FormControlBase
    {
        public PushButtonFormControl(bwn formObj, CellContext context, PageSettings pageSettings) : base(formObj, context, pageSettings)
        {
            this.pushButton = formObj;
        }

        protected override void RenderCellShapes()
        {
            DeferredTransform model = new DeferredTransform();
            clq pushButtonModel = new clq();
            this.Populate(pushButtonModel, model);
            pushButtonModel.ba = FormFieldKind.PushButton;
            pushButtonModel.a = this.pushButton.a;
            pushButtonModel.b = this.pushButton.b.g;
            pushButtonModel.c = this.pushButton.b.h;
            pushButtonModel.d = this.pushButton.b.j.c;
            pushButtonModel.e = this.pushButton.b.j.d;
            pushButtonModel.f = this.pushButton.b.k.c;
            pushButtonModel.g = this.pushButton.b.k.d;
            pushButtonModel.h = this.pushButton.b.i;
            pushButtonModel.i = this.pushButton.b.l.e;
            pushButtonModel.k = this.pushButton.b.l.g;
            pushButtonModel.j = this.pushButton.b.l.f;
            pushButtonModel.l = this.pushButton.b.l.h;
            model.Children.Add(pushButtonModel);
            this.fq_ = model;
        }

        private readonly bwn pushButton;
    }
}
