/*
 * Builds the render model for a list box. A ListBoxControl is filled by Populate and tagged
 * ListBox. da and dd are read through the bwi view, while de and dc come from the bwj's own b and
 * a.
 */
using GrapeCity.Documents.Text;

namespace GrapeCity.Documents.Excel.ViewModel
{
    internal class ListBoxFormControl : FormControlBase
    {
        public ListBoxFormControl(bwj formObj, CellContext context, PageSettings pageSettings) : base(formObj, context, pageSettings)
        {
            this.listBox = formObj;
        }

        protected override void RenderCellShapes()
        {
            DeferredTransform model = new DeferredTransform();
            ListBoxControl listBoxModel = new ListBoxControl();
            this.Populate(listBoxModel, model);
            listBoxModel.ba = FormFieldKind.ListBox;
            listBoxModel.al = this.listBox.s;
            listBoxModel.am = this.listBox.r;
            listBoxModel.db = this.listBox.c;
            listBoxModel.da = ((bwi)this.listBox).b;
            listBoxModel.de = this.listBox.b;
            listBoxModel.dc = this.listBox.a;
            listBoxModel.dd = ((bwi)this.listBox).a;
            listBoxModel.dh = this.listBox.e;
            model.Children.Add(listBoxModel);
            this.fq_ = model;
        }

        private readonly bwj listBox;
    }
}
