/*
 * Defines the spinner form control, which reports FormControlType.Spinner and builds its shape
 * with a ControlShapeBuilder from its own State.
 */
namespace GrapeCity.Documents.Excel.Forms;

internal class SpinnerControl : FormControlBase<SpinnerControl, ISpinner>, ISpinner, IControl<ISpinner>, IControl, IRangeBase, ICellLinkControl<int>, ICellLinkControl
{
	public override FormControlType FormControlType => FormControlType.Spinner;

	public override ShapeBuilder CreateBuilder()
	{
		return new ControlShapeBuilder(((FormControl2)this).State);
	}
}
