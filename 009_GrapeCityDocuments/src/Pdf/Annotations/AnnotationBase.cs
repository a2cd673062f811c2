#nullable enable

using System;
using System.Collections.ObjectModel;
using System.Drawing;
using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Wrappers;

namespace GrapeCity.Documents.Pdf.Annotations
{
	/// <summary>
	/// The names of annotation dictionaries' entries (PDF 1.7, 12.5).
	/// </summary>
	internal static class AnnotNames
	{
		internal static readonly PdfName Annot = PdfName.GetOrCreate("Annot");
		internal static readonly PdfName Annots = PdfName.GetOrCreate("Annots");
		internal static readonly PdfName Rect = PdfName.GetOrCreate("Rect");
		internal static readonly PdfName NM = PdfName.GetOrCreate("NM");
		internal static readonly PdfName AP = PdfName.GetOrCreate("AP");
		internal static readonly PdfName AS = PdfName.GetOrCreate("AS");
		internal static readonly PdfName BS = PdfName.GetOrCreate("BS");
		internal static readonly PdfName MK = PdfName.GetOrCreate("MK");
		internal static readonly PdfName BC = PdfName.GetOrCreate("BC");
		internal static readonly PdfName Widget = PdfName.GetOrCreate("Widget");
	}

	/// <summary>
	/// The annotation flags (F, PDF 1.7, table 165).
	/// </summary>
	[Flags]
	public enum AnnotationFlags
	{
		/// <summary>No flag.</summary>
		None = 0,
		/// <summary>Not shown when no handler for its type is there.</summary>
		Invisible = 1,
		/// <summary>Neither shown nor printed.</summary>
		Hidden = 2,
		/// <summary>Printed with the page.</summary>
		Print = 4,
		/// <summary>Not scaled with the page.</summary>
		NoZoom = 8,
		/// <summary>Not rotated with the page.</summary>
		NoRotate = 16,
		/// <summary>Printed but not shown.</summary>
		NoView = 32,
		/// <summary>The user may not change it.</summary>
		ReadOnly = 64,
		/// <summary>The user may not move or delete it.</summary>
		Locked = 128,
		/// <summary>NoView toggles on some events.</summary>
		ToggleNoView = 256,
		/// <summary>The user may not change its contents.</summary>
		LockedContents = 512,
	}

	/// <summary>
	/// Base class of the annotations of a page: a dictionary with a Subtype, a rectangle (Rect)
	/// on the page (P), flags (F), a color (C) and appearance streams (AP) with the current
	/// appearance state (AS).
	/// </summary>
	public abstract partial class AnnotationBase : PdfDictWrapper
	{
		private Page? m_Page;

		internal AnnotationBase(IPdfDict? dict) : base(dict ?? new PdfDictObject())
		{
		}

		/// <summary>Makes a new annotation of the given subtype.</summary>
		internal AnnotationBase(PdfName subtype) : base(new PdfDictObject())
		{
			m_PdfObject.Set(PdfName.Std.Type, AnnotNames.Annot);
			m_PdfObject.Set(PdfName.Std.Subtype, subtype);
		}

		/// <summary>Gets the subtype of the annotation (Widget, Link, Popup...).</summary>
		internal PdfName? Subtype => m_PdfObject.GetName(PdfName.Std.Subtype);

		/// <summary>Sets the page of an annotation read from the page's Annots, leaving its P entry as it is.</summary>
		internal void AttachToPage(Page page) => m_Page = page;

		/// <summary>Gets the page of the annotation; set when it is added to the page's annotations.</summary>
		public Page? Page
		{
			get => m_Page;
			internal set
			{
				m_Page = value;
				// P, the page the annotation is on.
				if (value == null)
					m_PdfObject.Remove(PdfName.GetOrCreate("P"));
				else
					m_PdfObject.Set(PdfName.GetOrCreate("P"), value);
			}
		}

		/// <summary>
		/// Gets or sets the rectangle of the annotation in default user space (Rect), as lower left
		/// and upper right corners: x, y, width and height of the RectangleF are PDF coordinates.
		/// </summary>
		public RectangleF Rect
		{
			get
			{
				var a = m_PdfObject.GetFloatArray(AnnotNames.Rect, true);
				if (a == null || a.Length < 4)
					return RectangleF.Empty;
				float x1 = Math.Min(a[0], a[2]), x2 = Math.Max(a[0], a[2]);
				float y1 = Math.Min(a[1], a[3]), y2 = Math.Max(a[1], a[3]);
				return new RectangleF(x1, y1, x2 - x1, y2 - y1);
			}
			set => m_PdfObject.Set(AnnotNames.Rect, new PdfArray(value.Left, value.Top, value.Right, value.Bottom));
		}

		/// <summary>Gets or sets the name of the annotation (NM).</summary>
		public string? Name
		{
			get => m_PdfObject.GetString(AnnotNames.NM, null);
			set => m_PdfObject.SetString(AnnotNames.NM, value);
		}

		/// <summary>Gets or sets the text shown for the annotation (Contents).</summary>
		public string? Contents
		{
			get => m_PdfObject.GetString(PdfName.Std.Contents, null);
			set => m_PdfObject.SetString(PdfName.Std.Contents, value);
		}

		/// <summary>Gets or sets the annotation flags (F).</summary>
		public AnnotationFlags Flags
		{
			get => (AnnotationFlags)m_PdfObject.GetInt(PdfName.Std.F, 0);
			set => m_PdfObject.SetInt(PdfName.Std.F, (int)value, 0);
		}

		/// <summary>Gets the color of the annotation (C): gray, RGB or CMYK components.</summary>
		private protected Color j()
		{
			var c = m_PdfObject.GetFloatArray(PdfName.Std.C, true);
			if (c == null || c.Length == 0)
				return Color.Transparent;
			static int B(float v) => (int)Math.Round(Math.Max(0f, Math.Min(1f, v)) * 255);
			switch (c.Length)
			{
				case 1:
					return Color.FromArgb(B(c[0]), B(c[0]), B(c[0]));
				case 3:
					return Color.FromArgb(B(c[0]), B(c[1]), B(c[2]));
				case 4:
					return Color.FromArgb(B((1 - c[0]) * (1 - c[3])), B((1 - c[1]) * (1 - c[3])), B((1 - c[2]) * (1 - c[3])));
				default:
					return Color.Transparent;
			}
		}

		/// <summary>Sets the color of the annotation (C) as RGB; a transparent color removes it.</summary>
		private protected void k(Color value)
		{
			if (value.A == 0)
				m_PdfObject.Remove(PdfName.Std.C);
			else
				m_PdfObject.Set(PdfName.Std.C, new PdfArray(value.R / 255f, value.G / 255f, value.B / 255f));
		}

		/// <summary>Gets or sets the appearance state (AS): which appearance of a sub-dictionary is shown.</summary>
		internal PdfName? m_AppearanceState
		{
			get => m_PdfObject.GetName(AnnotNames.AS);
			set
			{
				if (value == null)
					m_PdfObject.Remove(AnnotNames.AS);
				else
					m_PdfObject.Set(AnnotNames.AS, value);
			}
		}

		/// <summary>
		/// Returns the appearance dictionary (AP) entry of a kind (N, D or R), or null.
		/// </summary>
		internal IPdfDict? GetAppearance(PdfName kind)
		{
			if (!TryGetAppearanceDict(out var ap))
				return null;
			return ap.Get<IPdfDict>(kind, true);
		}

		/// <summary>Gets the appearance dictionary (AP) of the annotation.</summary>
		internal bool TryGetAppearanceDict(out IPdfDict ap)
		{
			return m_PdfObject.TryGet<IPdfDict>(AnnotNames.AP, out ap, true);
		}

		/// <summary>
		/// Renames the appearance stream of an appearance kind (N, D or R) from one state name to
		/// another.
		/// </summary>
		internal void SetAppearanceStreamValue(PdfName kind, PdfName oldName, PdfName newName)
		{
			var states = GetAppearance(kind);
			if (states == null || oldName == newName)
				return;
			if (states.Dict.TryGetValue(oldName, out var stream))
			{
				states.Dict.Remove(oldName);
				states.Dict[newName] = stream;
				states.Changed = true;
			}
		}
	}

	/// <summary>
	/// The styles of a border (the S entry of a border style dictionary).
	/// </summary>
	public enum BorderStyle
	{
		/// <summary>A solid line.</summary>
		Solid,
		/// <summary>A dashed line.</summary>
		Dashed,
		/// <summary>A raised (embossed) rectangle.</summary>
		Beveled,
		/// <summary>A lowered (engraved) rectangle.</summary>
		Inset,
		/// <summary>A line along the bottom.</summary>
		Underline,
	}

	/// <summary>
	/// The border of an annotation: its width, style, dash pattern and color.
	/// </summary>
	public class Border
	{
		/// <summary>The color of the border; transparent for none.</summary>
		internal Color m_Color = Color.Transparent;

		/// <summary>Gets or sets the width of the border in points.</summary>
		public float Width { get; set; } = 1f;

		/// <summary>Gets or sets the style of the border.</summary>
		public BorderStyle Style { get; set; } = BorderStyle.Solid;

		/// <summary>Gets or sets the dash pattern of a dashed border.</summary>
		public float[]? DashPattern { get; set; }

		/// <summary>Gets or sets the color of the border.</summary>
		public Color Color
		{
			get => m_Color;
			set => m_Color = value;
		}

		/// <summary>
		/// Returns true when nothing is drawn for the border: no width or no color. A color
		/// passed in stands for the border's own.
		/// </summary>
		internal bool NoBorder(Color? color)
		{
			var c = color ?? m_Color;
			return Width <= 0 || c.A == 0;
		}

		/// <summary>Reads the border of an annotation dictionary (BS, MK/BC).</summary>
		internal static Border FromDict(IPdfDict dict)
		{
			var b = new Border();
			if (dict.TryGet<IPdfDict>(AnnotNames.BS, out var bs, true))
			{
				b.Width = bs.GetFloat(PdfName.Std.W, 1f);
				switch (bs.GetName(PdfName.Std.S)?.AsString())
				{
					case "D": b.Style = BorderStyle.Dashed; break;
					case "B": b.Style = BorderStyle.Beveled; break;
					case "I": b.Style = BorderStyle.Inset; break;
					case "U": b.Style = BorderStyle.Underline; break;
				}
				b.DashPattern = bs.GetFloatArray(PdfName.Std.D, true);
			}
			if (dict.TryGet<IPdfDict>(AnnotNames.MK, out var mk, true))
			{
				var bc = mk.GetFloatArray(AnnotNames.BC, true);
				if (bc != null && bc.Length == 3)
					b.m_Color = Color.FromArgb((int)(bc[0] * 255), (int)(bc[1] * 255), (int)(bc[2] * 255));
				else if (bc != null && bc.Length == 1)
					b.m_Color = Color.FromArgb((int)(bc[0] * 255), (int)(bc[0] * 255), (int)(bc[0] * 255));
			}
			return b;
		}
	}
}
