#nullable enable

using System;
using System.Collections.Generic;
using GrapeCity.Documents.Fonts;
using GrapeCity.Documents.Pdf.Layers;
using GrapeCity.Documents.Pdf.Spec;

namespace GrapeCity.Documents.Pdf.Annotations
{
	public abstract partial class AnnotationBase
	{
		private static readonly PdfName s_OC = PdfName.GetOrCreate("OC");
		private static readonly PdfName s_OCGs = PdfName.GetOrCreate("OCGs");

		private bool m_AppearanceChanged;

		/// <summary>Records that the appearance changed, so viewers are not asked to rebuild it.</summary>
		internal void NotifyAppearanceChanged()
		{
			m_AppearanceChanged = true;
		}

		/// <summary>Gets whether the appearance was rebuilt since the annotation was made or read.</summary>
		internal bool AppearanceChanged => m_AppearanceChanged;

		/// <summary>
		/// Gets the pages the annotation is shown on: its page, or none. Clearing it takes the
		/// annotation off its page.
		/// </summary>
		internal AnnotationPageList Pages => new AnnotationPageList(this);

		private static readonly PdfName s_LE = PdfName.GetOrCreate("LE");

		/// <summary>
		/// Sets the rectangle of the annotation (Rect) from a rectangle in page space (y down from
		/// the top of the page's media box); without a page the rectangle is taken as it is.
		/// </summary>
		private protected void SetPageRect(System.Drawing.RectangleF pageRect)
		{
			var page = Page;
			if (page == null)
			{
				Rect = pageRect;
				return;
			}
			var box = page.MediaBox;
			Rect = new System.Drawing.RectangleF(pageRect.X + box.X, box.Y + box.Height - pageRect.Bottom, pageRect.Width, pageRect.Height);
		}

		private static readonly string[] s_LineEndingNames = { "None", "Square", "Circle", "Diamond", "OpenArrow", "ClosedArrow", "Butt", "ROpenArrow", "RClosedArrow", "Slash" };

		/// <summary>The line ending at the index (0 the start, 1 the end) of the line endings array (LE); None when there is none.</summary>
		private protected LineEndingStyle GetLineEnding(int index)
		{
			var names = m_PdfObject.GetNameArray(s_LE, true);
			if (names == null || index < 0 || index >= names.Length)
				return LineEndingStyle.None;
			int i = Array.IndexOf(s_LineEndingNames, names[index]?.AsString());
			return i < 0 ? LineEndingStyle.None : (LineEndingStyle)i;
		}

		/// <summary>Sets the line ending at the index (0 the start, 1 the end) in LE; returns false when it was that already.</summary>
		private protected bool SetLineEnding(int index, LineEndingStyle style)
		{
			if (GetLineEnding(index) == style)
				return false;
			var values = new IPdfObject[] { PdfName.GetOrCreate(s_LineEndingNames[(int)GetLineEnding(0)]), PdfName.GetOrCreate(s_LineEndingNames[(int)GetLineEnding(1)]) };
			values[index] = PdfName.GetOrCreate(s_LineEndingNames[(int)style]);
			m_PdfObject.Set(s_LE, new PdfArray(values));
			return true;
		}

		/// <summary>Gets or sets whether the annotation may not be moved, resized or deleted (the Locked flag).</summary>
		public bool Locked
		{
			get => (Flags & AnnotationFlags.Locked) != 0;
			set => Flags = value ? Flags | AnnotationFlags.Locked : Flags & ~AnnotationFlags.Locked;
		}

		/// <summary>Gets or sets whether the contents (the value of a widget's field) may not be changed (the LockedContents flag).</summary>
		public bool LockedContents
		{
			get => (Flags & AnnotationFlags.LockedContents) != 0;
			set => Flags = value ? Flags | AnnotationFlags.LockedContents : Flags & ~AnnotationFlags.LockedContents;
		}

		/// <summary>Gets whether the annotation has associated files (AF, PDF 2.0).</summary>
		public bool HasAssociatedFiles => PdfObjectHelper.GetArrayCount(m_PdfObject, PdfName.Std.AF, true) > 0;

		/// <summary>Gets the files associated with the annotation (AF).</summary>
		public AssociatedFiles AssociatedFiles => AssociatedFiles.CreateFromDict(Doc!, m_PdfObject, PdfName.Std.AF, true);

		/// <summary>
		/// Calls the visitor for each appearance stream of the annotation (AP: N, R and D, each a
		/// stream or a dictionary of streams by appearance state) with the dictionary that holds
		/// it and its key there; stops and returns false as soon as the visitor does.
		/// </summary>
		internal bool VisitAppearanceStreams(Func<IPdfDict, PdfName, IPdfDict, bool> visit)
		{
			if (!TryGetAppearanceDict(out var ap))
				return true;
			foreach (var kind in new List<PdfName>(ap.Dict.Keys))
			{
				if (!(ap.Dict[kind]?.Resolve() is IPdfDict entry))
					continue;
				if (entry is PdfStreamObjectBase || entry is FormXObject)
				{
					if (!visit(ap, kind, entry))
						return false;
					continue;
				}
				foreach (var state in new List<PdfName>(entry.Dict.Keys))
				{
					if (entry.Dict[state]?.Resolve() is IPdfDict stream && (stream is PdfStreamObjectBase || stream is FormXObject))
					{
						if (!visit(entry, state, stream))
							return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// The form of an appearance stream: the wrapper in the entry when there is one, else a
		/// new one put in the entry's place, so changes to the form are written with the annotation.
		/// </summary>
		private FormXObject GetAppearanceForm(IPdfDict holder, PdfName key, IPdfDict stream)
		{
			if (holder.Dict[key] is FormXObject form)
				return form;
			if (stream is FormXObject wrapped)
				return wrapped;
			form = new FormXObject(Doc!, stream);
			holder.Dict[key] = form;
			if (ReferenceEquals(holder.Dict, GetAppearanceDictEntries()) && key == PdfName.Std.N)
				m_AppearanceXObject = form;
			return form;
		}

		private IDictionary<PdfName, IPdfObject>? GetAppearanceDictEntries() => TryGetAppearanceDict(out var ap) ? ap.Dict : null;

		/// <summary>
		/// Calls the visitor for each appearance form of the annotation with its key (the
		/// appearance kind, or the state of a state dictionary); the forms take the place of the
		/// streams, so what the visitor changes in them is written. Stops and returns false as
		/// soon as the visitor does.
		/// </summary>
		internal bool EnumerateUpdatedFormXObjects(Func<PdfName, FormXObject, bool> visit)
		{
			return VisitAppearanceStreams((holder, key, stream) => visit(key, GetAppearanceForm(holder, key, stream)));
		}

		/// <summary>
		/// Takes the layer off the annotation: an OC entry that is the layer is removed, and an
		/// optional content membership dictionary loses the layer from its OCGs.
		/// </summary>
		internal void RemoveLayer(OptionalContentGroup layer)
		{
			if (layer == null || !m_PdfObject.Dict.TryGetValue(s_OC, out var oc) || oc == null)
				return;
			if (IsSameObject(oc, layer))
			{
				m_PdfObject.Remove(s_OC);
				return;
			}
			if (!(oc.Resolve() is IPdfDict ocmd) || !ocmd.Dict.TryGetValue(s_OCGs, out var ocgs) || ocgs == null)
				return;
			if (IsSameObject(ocgs, layer))
			{
				ocmd.Remove(s_OCGs);
				ocmd.Changed = true;
			}
			else if (ocgs.Resolve() is IPdfArray array)
			{
				for (int i = array.Array.Count - 1; i >= 0; i--)
				{
					if (IsSameObject(array.Array[i], layer))
					{
						array.Array.RemoveAt(i);
						array.Changed = true;
					}
				}
			}
		}

		/// <summary>True when the entry is the wrapper, its dictionary, or a reference to it.</summary>
		private static bool IsSameObject(IPdfObject entry, Wrappers.PdfWrapperBase wrapper)
		{
			if (ReferenceEquals(entry, wrapper))
				return true;
			var target = wrapper.PdfObject;
			if (target == null)
				return false;
			if (ReferenceEquals(entry.Resolve(), target) || (entry.Resolve() is Wrappers.PdfWrapperBase w && ReferenceEquals(w.PdfObject, target)))
				return true;
			return entry is IPdfRef r && target.Indirect && r.Ref != null && r.Ref.ObjID.Equals(target.ObjID);
		}
	}
}
