#nullable enable

using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Wrappers;

namespace GrapeCity.Documents.Pdf.Annotations
{
	public abstract partial class AnnotationBase
	{
		private static readonly PdfName s_CA = PdfName.GetOrCreate("CA");

		private float? m_OpacityValue;

		/// <summary>
		/// Gets or sets the opacity of the annotation, kept in the wrapper: read from CA when first
		/// needed, written back to CA before the document is saved (see <see cref="PrepareToWrite"/>).
		/// </summary>
		private protected float m_Opacity
		{
			get => m_OpacityValue ??= m_PdfObject.GetFloat(s_CA, 1f);
			set => m_OpacityValue = value;
		}

		/// <summary>Writes the values the annotation keeps outside its dictionary before the document is saved.</summary>
		internal void PrepareToWrite() => SaveVertexFlags();

		/// <summary>
		/// Writes the values kept in the wrapper to the dictionary: the opacity (CA); kinds with
		/// vertices write how their points are given as well.
		/// </summary>
		private protected virtual void SaveVertexFlags()
		{
			if (m_OpacityValue.HasValue)
				m_PdfObject.SetFloat(s_CA, m_OpacityValue.Value, 1f);
			// A border changed through the wrapper (width, style, dashes) is written back.
			if (m_BorderValue != null && !SameBorder(m_BorderValue, Border.FromDict(m_PdfObject)))
				ApplyBorder();
		}

		private static bool SameBorder(Border a, Border b)
		{
			if (a.Width != b.Width || a.Style != b.Style)
				return false;
			var da = a.DashPattern ?? System.Array.Empty<float>();
			var db = b.DashPattern ?? System.Array.Empty<float>();
			if (da.Length != db.Length)
				return false;
			for (int i = 0; i < da.Length; i++)
				if (da[i] != db[i])
					return false;
			return true;
		}

		/// <summary>Rebuilds the appearance stream after a property that shows in it changed.</summary>
		internal void UpdateAppearanceStream() => UpdateAppearance();

		/// <summary>The copy gets a copy of the dictionary and the values the source keeps outside it.</summary>
		private protected override void MergeInto(PdfWrapperBase source, MergeDocumentsData data)
		{
			base.MergeInto(source, data);
			CopyPropertiesFrom(source, data);
		}

		/// <summary>Copies the values the source annotation keeps outside its dictionary.</summary>
		private protected virtual void CopyPropertiesFrom(PdfWrapperBase source, MergeDocumentsData data)
		{
			if (source is AnnotationBase annotation)
				m_OpacityValue = annotation.m_OpacityValue;
		}
	}

	/// <summary>Entries of annotation dictionaries.</summary>
	internal static class AnnotationDictExt
	{
		/// <summary>A colour entry (gray, RGB or CMYK components); the default when there is none.</summary>
		internal static System.Drawing.Color GetColor(this IPdfDict dict, PdfName key, System.Drawing.Color defValue)
		{
			var c = dict.GetFloatArray(key, true);
			if (c == null)
				return defValue;
			static int B(float v) => (int)System.Math.Round(System.Math.Max(0f, System.Math.Min(1f, v)) * 255);
			switch (c.Length)
			{
				case 1:
					return System.Drawing.Color.FromArgb(B(c[0]), B(c[0]), B(c[0]));
				case 3:
					return System.Drawing.Color.FromArgb(B(c[0]), B(c[1]), B(c[2]));
				case 4:
					return System.Drawing.Color.FromArgb(B((1 - c[0]) * (1 - c[3])), B((1 - c[1]) * (1 - c[3])), B((1 - c[2]) * (1 - c[3])));
				default:
					return defValue;
			}
		}

		/// <summary>Sets a colour entry as RGB components; the default (or a transparent colour) removes it.</summary>
		internal static void SetColor(this IPdfDict dict, PdfName key, System.Drawing.Color value, System.Drawing.Color defValue)
		{
			if (value.ToArgb() == defValue.ToArgb() || value.A == 0)
				dict.Remove(key);
			else
				dict.Set(key, new PdfArray(value.R / 255f, value.G / 255f, value.B / 255f));
		}

		/// <summary>A number entry; null when there is none.</summary>
		internal static float? GetFloat(this IPdfDict dict, PdfName key) => dict.TryGetFloat(key, out var v) ? v : (float?)null;

		/// <summary>Sets a number entry; null removes it.</summary>
		internal static void SetFloat(this IPdfDict dict, PdfName key, float? value)
		{
			if (value.HasValue)
				dict.Set(key, new PdfNumber(value.Value));
			else
				dict.Remove(key);
		}

		/// <summary>Sets a rich text entry (RC, RV: XHTML kept as a text string); null or empty removes it.</summary>
		internal static void SetRichTextNotEmpty(this IPdfDict dict, PdfName key, string? value)
		{
			if (string.IsNullOrEmpty(value))
				dict.Remove(key);
			else
				dict.Set(key, PdfString.FromString(value));
		}
	}
}
