/*
 * Compares byte sequences by content, with a hash that depends on element order, and defines a
 * content processor that starts from the identity matrix, optionally copies a given graphics
 * state, and does nothing when asked to draw form XObjects.
 */
namespace GrapeCity.Documents.Fonts
{
	using System.Collections.Generic;
	using GrapeCity.Documents.Pdf;
	using GrapeCity.Documents.Pdf.Spec;

	internal class ByteListComparer : IEqualityComparer<IList<byte>>
	{
		public static readonly ByteListComparer Instance = new ByteListComparer();

		private ByteListComparer()
		{
		}

		/// <summary>
		/// Null and zero-length lists count as the same empty value: null against an empty array
		/// gives true, and [1] against null gives false.
		/// </summary>
		public static bool AreEqualOrBothEmpty(IList<byte> x, IList<byte> y)
		{
			bool xEmpty = x == null || !(x.Count > 0);
			bool yEmpty = y == null || !(y.Count > 0);
			if (xEmpty && yEmpty)
			{
				return true;
			}
			if (xEmpty ^ yEmpty)
			{
				return false;
			}
			return Instance.Equals(x, y);
		}

		public bool Equals(IList<byte> x, IList<byte> y)
		{
			if (x.Count != y.Count)
			{
				return false;
			}
			for (int i = 0; i < x.Count; i++)
			{
				if (x[i] != y[i])
				{
					return false;
				}
			}
			return true;
		}

		public int GetHashCode(IList<byte> bytes)
		{
			int num = 0;
			foreach (byte value in bytes)
			{
				// For {1, 2}: (0*31)^1 = 1, then (1*31)^2 = 29, so equal sequences hash equally.
				num = (num * 31) ^ value;
			}
			return num;
		}
	}

	internal class DrawFormXObjectSkipper : ContentProcessor
	{
		public DrawFormXObjectSkipper(ContentSource source, PageResources resources, ContentProcessor.GraphicsContext state) : base(source, System.Numerics.Matrix3x2.Identity, resources, RenderOptions.c, null)
		{
			if (state != null)
			{
				this.d.CopyFrom(state);
			}
		}

		protected override void DrawFormXObject(PdfName name, FormXObject form)
		{
		}
	}
}
