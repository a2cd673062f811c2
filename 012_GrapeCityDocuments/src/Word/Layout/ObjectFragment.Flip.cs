using System;

namespace GrapeCity.Documents.Word.Layout
{
	public abstract partial class ObjectFragment : LayoutElement
	{
		/// <summary>
		/// Mirrors the bitmap across its horizontal middle line, in place: the first row swaps
		/// with the last, the second with the one before the last, and so on, so that a reflection
		/// shows the object upside down. Rows are <paramref name="width"/> pixels long.
		/// </summary>
		private unsafe static void FlipHorizontal(Documents.Imaging.GcBitmap bmp, int width)
		{
			uint* pixels = bmp.Pixels;
			int height = bmp.PixelHeight;
			for (int top = 0, bottom = height - 1; top < bottom; top++, bottom--)
			{
				var upper = new Span<uint>(pixels + (long)top * width, width);
				var lower = new Span<uint>(pixels + (long)bottom * width, width);
				for (int x = 0; x < width; x++)
				{
					uint t = upper[x];
					upper[x] = lower[x];
					lower[x] = t;
				}
			}
		}
	}
}
