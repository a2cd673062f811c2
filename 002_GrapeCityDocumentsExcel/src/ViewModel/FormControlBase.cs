/*
 * Shared base for the form-control renderers. Populate copies the common appearance and text
 * settings from the held form object onto a ButtonElement and computes its text rectangle. Each
 * subclass's RenderCellShapes calls Populate and then sets its kind-specific fields.
 */
using GrapeCity.Documents.Text;

namespace GrapeCity.Documents.Excel.ViewModel
{
	internal class FormControlBase : CellIconRenderer
	{
		public FormControlBase(CellDataType formObj, CellContext context, PageSettings pageSettings) : base(context, pageSettings)
		{
			this.formObject = formObj;
		}

		public void Populate(ButtonElement element, DeferredTransform model)
		{
			CellFormat format = base.Format;
			// When there is no cell format, Book.bx_.bf(0) is used instead.
			if (format == null)
			{
				format = Book.bx_.bf(0);
			}
			MeasuredSize sizeBufferWidth = this.CreateFontMetrics(format.nqu);
			RectF stringBounds = new RectF(((CellContentBase)this).Left, ((CellContentBase)this).Top, ((LayoutBase)this).l, ((LayoutBase)this).m);
			// Margins are applied before conditional formats, and the conditional-format step may
			// also add items to model.
			stringBounds = this.OffsetByMargins(stringBounds);
			stringBounds = this.ApplyConditionalFormats(model, stringBounds, this);
			// Passes minus a quarter of the font metric's jbb to RectF.g; a jbb of 12 gives -3.
			stringBounds.g(-sizeBufferWidth.jbb / 4.0);
			element.av = this.formObject.y;
			element.al = this.formObject.s;
			element.am = this.formObject.r;
			element.ar = this.formObject.u;
			element.aq = this.formObject.t;
			element.@as = this.formObject.v;
			element.at = this.formObject.w;
			element.au = this.formObject.x;
			element.aw = this.formObject.z;
			element.z = stringBounds;
			// i keeps the full rectangle e, while z holds the adjusted text rectangle.
			element.i = new RectF?(((LayoutBase)this).e);
			element.ao = this.formObject.aa.g;
			element.ap = this.formObject.aa.h;
			element.an = new TextContent
			{
				b = this.formObject.aa.j,
				c = this.formObject.aa.k,
				a = this.formObject.aa.i
			};
			element.ay = this.formObject.ab.e;
			element.az = this.formObject.ab.d;
			element.ax = this.formObject.ab.f;
			element.t = this.formObject.ac;
			element.bb = this.formObject.ah;
			// Each of ad, ae, af and ag may be null, in which case the element receives null
			// instead of its a.
			element.bc = this.formObject.ad != null ? this.formObject.ad.a : null;
			element.bd = this.formObject.ae != null ? this.formObject.ae.a : null;
			element.be = this.formObject.af != null ? this.formObject.af.a : null;
			element.bf = this.formObject.ag != null ? this.formObject.ag.a : null;
			element.bg = this.formObject.aa.l;
		}

		private readonly CellDataType formObject;
	}
}
