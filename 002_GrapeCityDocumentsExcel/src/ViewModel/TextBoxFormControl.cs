/*
 * Builds the render model for a text-box style field, choosing the model class from the runtime
 * type of the bwh. bwp gets clk, bwq gets cll, bwr gets clm, and anything else gets a plain clj.
 * Shared settings come from Populate, then twenty-four bwh values, then the fields of the matching
 * subtype.
 */
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Text;


namespace GrapeCity.Documents.Excel.ViewModel
{
    internal class TextBoxFormControl : FormControlBase
    {
        public TextBoxFormControl(bwh formObj, CellContext context, PageSettings pageSettings) : base(formObj, context, pageSettings)
        {
            this.textBox = formObj;
        }

        protected override void RenderCellShapes()
        {
            DeferredTransform model = new DeferredTransform();
            clj pictureModel = null;
            // The same type checks run again further down in the same order. The two chains must
            // stay in step so that each cast there matches the model created here.
            if (this.textBox is bwp)
            {
                pictureModel = new clk();
            }
            else if (this.textBox is bwq)
            {
                pictureModel = new cll();
            }
            else if (this.textBox is bwr)
            {
                pictureModel = new clm();
            }
            else
            {
                pictureModel = new clj();
            }

            // ba is set before Populate; Populate does not write ba, so the value stays.
            pictureModel.ba = FormFieldKind.TextBox;
            this.Populate(pictureModel, model);
            pictureModel.al = this.textBox.s;
            pictureModel.am = ((CellDataType)this.textBox).r;
            pictureModel.bu = this.textBox.a;
            pictureModel.bv = this.textBox.b;
            pictureModel.bw = this.textBox.c;
            pictureModel.bn = this.textBox.d;
            pictureModel.bi = this.textBox.e;
            pictureModel.bx = this.textBox.f;
            pictureModel.bj = this.textBox.g;
            pictureModel.bk = this.textBox.h;
            pictureModel.bl = this.textBox.i;
            pictureModel.bm = this.textBox.j;
            pictureModel.bo = this.textBox.k;
            pictureModel.cb = this.textBox.l;
            pictureModel.cc = this.textBox.m;
            pictureModel.cd = this.textBox.n;
            pictureModel.cm = this.textBox.o;
            pictureModel.cn = this.textBox.p;
            pictureModel.co = this.textBox.q;
            pictureModel.cp = this.textBox.r;
            pictureModel.cq = this.textBox.ao;
            pictureModel.cr = this.textBox.ap;
            pictureModel.cs = this.textBox.aq;
            pictureModel.ct = this.textBox.ar;
            // These casts hold because the first chain created the matching model class for the
            // same runtime type.
            if (this.textBox is bwp)
            {
                bwp listFormObj = (bwp)this.textBox;
                ((clk)pictureModel).cv = listFormObj.a;
            }
            else if (this.textBox is bwq)
            {
                bwq pictureFormObj = (bwq)this.textBox;
                cll pictureViewModel = (cll)pictureModel;
                // cll receives two values, cy and cz, from the bwq.
                pictureViewModel.cy = pictureFormObj.a;
                pictureViewModel.cz = pictureFormObj.b;
            }
            else if (this.textBox is bwr)
            {
                bwr buttonFormObj = (bwr)this.textBox;
                ((clm)pictureModel).cz = buttonFormObj.a;
            }

            model.Children.Add(pictureModel);
            this.fq_ = model;
        }

        private readonly bwh textBox;
    }
}
