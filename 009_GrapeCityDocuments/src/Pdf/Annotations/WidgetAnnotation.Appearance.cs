#nullable enable

using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using GrapeCity.Documents.Pdf.Spec;

namespace GrapeCity.Documents.Pdf.Annotations
{
	public partial class WidgetAnnotation
	{
		private static readonly PdfName s_BG = PdfName.GetOrCreate("BG");

		/// <summary>
		/// Gets or sets the background color of the widget (MK BG); null when it has none (the
		/// widget is transparent).
		/// </summary>
		public Color? BackColor
		{
			get
			{
				var mk = m_PdfObject.Get<IPdfDict>(AnnotNames.MK, true);
				var c = mk?.GetFloatArray(s_BG, true);
				if (c == null)
					return null;
				static int B(float v) => (int)System.Math.Round(System.Math.Clamp(v, 0f, 1f) * 255f);
				switch (c.Length)
				{
					case 1: return Color.FromArgb(B(c[0]), B(c[0]), B(c[0]));
					case 3: return Color.FromArgb(B(c[0]), B(c[1]), B(c[2]));
					case 4:
						// CMYK, converted naively.
						return Color.FromArgb(B((1 - c[0]) * (1 - c[3])), B((1 - c[1]) * (1 - c[3])), B((1 - c[2]) * (1 - c[3])));
					default: return null;
				}
			}
			set
			{
				var mk = m_PdfObject.Get<IPdfDict>(AnnotNames.MK, true);
				if (value == null || value.Value.A == 0)
				{
					mk?.Set(s_BG, null);
					return;
				}
				if (mk == null)
				{
					mk = new PdfDict();
					m_PdfObject.Set(AnnotNames.MK, mk);
				}
				var v = value.Value;
				mk.Set(s_BG, new PdfArray(v.R / 255f, v.G / 255f, v.B / 255f));
			}
		}

		/// <summary>
		/// Gives the widget a new, empty normal appearance form the size of its rectangle (the form it
		/// has is reused, emptied) and returns it, to be drawn on.
		/// </summary>
		internal FormXObject SetFormXObject()
		{
			var r = Rect;
			var fxo = GetAppearanceXObject();
			if (fxo != null && fxo.PdfObject is StreamPdfObject)
			{
				fxo.Bounds = new RectangleF(0f, 0f, r.Width, r.Height);
				fxo.SetContent(null, false);
			}
			else
			{
				fxo = CreateBorderXObject();
			}
			return fxo;
		}

		/// <summary>
		/// Makes a form the widget's normal appearance (finishing what its graphics drew); returns
		/// true when the widget's appearance changed.
		/// </summary>
		internal bool UpdateAppearances(FormXObject appearance)
		{
			if (appearance == null)
				return false;
			appearance.FlushGraphics();
			bool changed = SetAppearanceXObject(appearance);
			// A form that was the appearance already changed its content.
			return changed || ReferenceEquals(GetAppearanceXObject(), appearance);
		}

	}

	/// <summary>The pages an annotation (a widget) is shown on: a view of its page.</summary>
	internal sealed class AnnotationPageList : IEnumerable<Page>
	{
		private readonly AnnotationBase m_Widget;

		internal AnnotationPageList(AnnotationBase widget) => m_Widget = widget;

		public int Count => m_Widget.Page != null ? 1 : 0;

		public Page this[int index] => index == 0 && m_Widget.Page != null ? m_Widget.Page : throw new System.ArgumentOutOfRangeException(nameof(index));

		/// <summary>Shows the annotation on a page (it leaves the page it was on).</summary>
		public void Add(Page page)
		{
			Clear();
			page.Annotations.Add(m_Widget);
		}

		/// <summary>Takes the annotation off its page.</summary>
		public void Clear()
		{
			var page = m_Widget.Page;
			if (page == null)
				return;
			page.Annotations.Remove(m_Widget);
			m_Widget.Page = null;
		}

		public IEnumerator<Page> GetEnumerator()
		{
			if (m_Widget.Page != null)
				yield return m_Widget.Page;
		}

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}
}
