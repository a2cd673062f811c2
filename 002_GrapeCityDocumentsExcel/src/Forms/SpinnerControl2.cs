/*
 * Spinner form control: all range behaviour comes from RangeControlBase, and only its type and
 * renderer are set here.
 */
using GrapeCity.Documents.Excel.Drawing;

namespace GrapeCity.Documents.Excel.Forms
{
  internal class SpinnerControl2 : RangeControlBase<SpinnerControl2, ISpinner>, ISpinner
  {
    public override FormControlType FormControlType { get { return FormControlType.Spinner; } }
    public override ControlPeer CreateRenderer()
    {
      return new SpinnerControl(Locale);
    } 
  }
}
