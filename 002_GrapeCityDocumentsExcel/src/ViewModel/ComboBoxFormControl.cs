/*
 * Builds the render model for a combo box. Populate fills a ListBoxControl, which is tagged
 * ComboBox and given seven values from the bwk. The control is then added as the only child of a
 * new group stored in fq_.
 */
using GrapeCity.Documents.Text;

namespace GrapeCity.Documents.Excel.ViewModel
{
    internal class ComboBoxFormControl : FormControlBase
    {
        public ComboBoxFormControl(bwk formObj, CellContext context, PageSettings pageSettings) : base(formObj, context, pageSettings)
        {
            this.comboBox = formObj;
        }

        protected override void RenderCellShapes()
        {
            DeferredTransform model = new DeferredTransform();
            ListBoxControl comboBoxModel = new ListBoxControl();
            this.Populate(comboBoxModel, model);
            comboBoxModel.ba = FormFieldKind.ComboBox;
            comboBoxModel.al = this.comboBox.s;
            comboBoxModel.am = this.comboBox.r;
            comboBoxModel.da = this.comboBox.b;
            comboBoxModel.db = this.comboBox.c;
            // Reads a through the bwi view, while the line after reads the bwk's own a for df.
            comboBoxModel.dd = ((bwi)this.comboBox).a;
            comboBoxModel.df = this.comboBox.a;
            comboBoxModel.dh = this.comboBox.e;
            comboBoxModel.dg = this.comboBox.d;
            model.Children.Add(comboBoxModel);
            this.fq_ = model;
        }

        private readonly bwk comboBox;
    }
}
