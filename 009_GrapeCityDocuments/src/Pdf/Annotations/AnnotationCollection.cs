using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using GrapeCity.Documents.Pdf.Spec;

namespace GrapeCity.Documents.Pdf.Annotations
{
	/// <summary>
	/// The annotations of a page. Adding or removing one changes the page's Annots array with it,
	/// and sets or clears the annotation's page.
	/// </summary>
	public class AnnotationCollection : Collection<AnnotationBase>
	{
		private readonly Page m_Page;

		internal AnnotationCollection(Page page)
		{
			m_Page = page;
			Load();
		}

		/// <summary>
		/// Wraps the annotations the page's Annots array holds (a page read from a document): the
		/// wrapper the document already made for one (a field's widget) is used when there is one.
		/// The array is left as it is.
		/// </summary>
		private void Load()
		{
			var annots = GetAnnots(false);
			if (annots == null)
				return;
			foreach (var item in annots.Array)
			{
				if (item == null)
					continue;
				var a = item as AnnotationBase;
				if (a == null && item is IPdfRef r && r.TryGetObject(out var target))
					a = target as AnnotationBase ?? OwnWidget(target as AcroForms.Field);
				if (a == null)
					a = GrapeCity.Documents.Fonts.PdfObjectHelper.GetDirectObject<AnnotationBase, IPdfDict>(m_Page.Doc, item, AnnotationBase.Create);
				if (a == null)
					continue;
				if (a.Page == null)
					a.AttachToPage(m_Page);
				// Straight into the list: the item is in Annots already.
				base.InsertItem(Count, a);
			}
		}

		/// <summary>The widget of a field whose dictionary is the widget's too (a field with one widget); null else.</summary>
		private static AnnotationBase OwnWidget(AcroForms.Field field)
		{
			if (field == null)
				return null;
			foreach (var w in field.Widgets)
				if (ReferenceEquals(w.PdfObject, field.PdfObject))
					return w;
			return null;
		}

		private IPdfArray GetAnnots(bool create)
		{
			IPdfDict dict = (IPdfDict)m_Page.PdfObject;
			if (!dict.TryGet<IPdfArray>(AnnotNames.Annots, out var annots, true) && create)
			{
				annots = new PdfArray();
				dict.Set(AnnotNames.Annots, annots);
			}
			return annots;
		}

		protected override void InsertItem(int index, AnnotationBase item)
		{
			if (item == null)
				throw new ArgumentNullException(nameof(item));
			if (item.Page != null && item.Page != m_Page)
				throw new ArgumentException("The annotation is on another page.", nameof(item));
			base.InsertItem(index, item);
			item.Page = m_Page;
			GetAnnots(true).Add(item);
		}

		protected override void SetItem(int index, AnnotationBase item)
		{
			if (item == null)
				throw new ArgumentNullException(nameof(item));
			RemoveFromAnnots(this[index]);
			base.SetItem(index, item);
			item.Page = m_Page;
			GetAnnots(true).Add(item);
		}

		protected override void RemoveItem(int index)
		{
			RemoveFromAnnots(this[index]);
			base.RemoveItem(index);
		}

		protected override void ClearItems()
		{
			foreach (var item in this)
				RemoveFromAnnots(item);
			base.ClearItems();
		}

		/// <summary>
		/// Sorts the annotations with the comparison (stable: equal ones keep their order), and the
		/// page's Annots array into the same order.
		/// </summary>
		public void Sort(Comparison<AnnotationBase> comparison)
		{
			if (comparison == null)
				throw new ArgumentNullException(nameof(comparison));
			var sorted = new List<AnnotationBase>(Items);
			var position = new Dictionary<AnnotationBase, int>(ReferenceEqualityComparer.Instance);
			for (int i = 0; i < sorted.Count; i++)
				position[sorted[i]] = i;
			sorted.Sort((x, y) =>
			{
				int c = comparison(x, y);
				return c != 0 ? c : position[x].CompareTo(position[y]);
			});
			for (int i = 0; i < sorted.Count; i++)
				Items[i] = sorted[i];
			var annots = GetAnnots(false);
			if (annots == null)
				return;
			// Entries of no annotation in the list go last, in the order they had.
			var entries = annots.Array.OrderBy(o =>
			{
				int i = sorted.FindIndex(item => ReferenceEquals(o, item) || ReferenceEquals(o, item.PdfObject) || (o is IPdfRef r && ReferenceEquals(r.Ref, item.PdfObject)));
				return i < 0 ? int.MaxValue : i;
			}).ToList();
			for (int i = 0; i < entries.Count; i++)
				annots.Array[i] = entries[i];
			annots.Changed = true;
		}

		private void RemoveFromAnnots(AnnotationBase item)
		{
			item.Page = null;
			var annots = GetAnnots(false);
			if (annots == null)
				return;
			for (int i = annots.Count() - 1; i >= 0; i--)
			{
				var o = annots.GetItem(i);
				if (ReferenceEquals(o, item) || ReferenceEquals(o, item.PdfObject) || (o is IPdfRef r && ReferenceEquals(r.Ref, item.PdfObject)))
					annots.Array.RemoveAt(i);
			}
		}
	}
}
