/*
 * Holds a width and height in doubles that can be scaled in place and converted to and from
 * System.Drawing.SizeF. Converting to SizeF narrows each value to float and may lose precision.
 */
using System.Drawing;

namespace GrapeCity.Documents.Excel
{
  internal struct SizeD
  {
    public double Width;
    public double Height;

    public SizeD(double width, double height)
    {
      this.Width = width;
      this.Height = height;
    }

    public void Scale(double scaleX, double scaleY)
    {
      this.Width *= scaleX;
      this.Height *= scaleY;
    }

    public SizeF ToSizeF() => new SizeF((float) this.Width, (float) this.Height);

    public static SizeD FromSizeF(SizeF size) => new SizeD((double) size.Width, (double) size.Height);
  }
}
