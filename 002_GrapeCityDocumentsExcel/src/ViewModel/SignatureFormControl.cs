/*
 * Builds the render model for a signature field. After Populate fills the shared settings, it
 * copies a and c from the bwo and appends every item of the bwo's b list, in order, to the model's
 * c collection. The group is then stored as fq_.
 */
using GrapeCity.Documents.Text;

namespace GrapeCity.Documents.Excel.ViewModel
{
    internal class SignatureFormControl : FormControlBase
    {
        public SignatureFormControl(bwo formObj, CellContext context, PageSettings pageSettings) : base(formObj, context, pageSettings)
        {
            this.signature = formObj;
        }

        protected override void RenderCellShapes()
        {
            DeferredTransform model = new DeferredTransform();
            clr signatureModel = new clr();
            this.Populate(signatureModel, model);
            signatureModel.ba = FormFieldKind.Signature;
            signatureModel.a = this.signature.a;
            signatureModel.b = this.signature.c;
            // Items are appended, so anything already in c stays ahead of them.
            for (int i = 0; i < this.signature.b.Count; i++)
            {
                signatureModel.c.Add(this.signature.b[i]);
            }

            model.Children.Add(signatureModel);
            this.fq_ = model;
        }

        private readonly bwo signature;
    }
}
