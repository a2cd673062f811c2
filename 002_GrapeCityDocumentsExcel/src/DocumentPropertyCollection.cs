/*
 * Serves both the built-in and the custom property collections of a workbook, switching on the
 * isBuiltIn flag fixed at construction. The built-in list holds names whose values live in model
 * fields, while the custom list holds EmbeddedObjectInfo entries that carry their own data. Each
 * lookup wraps the matching entry in a new DocumentProperty, and removing a built-in entry also
 * resets its model field through ResetBuiltInValue.
 */
using System;

namespace GrapeCity.Documents.Excel
{
	internal class DocumentPropertyCollection : IDocumentPropertyCollection
	{
		private IWorkbookDocument document;

		private bool isBuiltIn;

		internal DocumentPropertyCollection(Workbook workbook, bool isBuiltIn)
		{
			document = workbook.Model;
			this.isBuiltIn = isBuiltIn;
		}

		/// <summary>
		/// Returns the first entry whose name matches by current-culture, case-insensitive
		/// comparison, or null when none does. The returned property keeps the stored spelling, so
		/// this["title"] on a stored "Title" gives a property named Title, which the case-sensitive
		/// name tables in DocumentProperty recognise.
		/// </summary>
		public IDocumentProperty this[string name]
		{
			get
			{
				if (isBuiltIn)
				{
					foreach (string text in document.BuiltInDocumentProperties)
					{
						if (string.Equals(text, name, StringComparison.CurrentCultureIgnoreCase))
						{
							return new DocumentProperty(document, text);
						}
					}
					return null;
				}
				foreach (EmbeddedObjectInfo info in document.CustomDocumentProperties)
				{
					if (string.Equals(info.ProgId, name, StringComparison.CurrentCultureIgnoreCase))
					{
						return new DocumentProperty(document, info);
					}
				}
				return null;
			}
		}

		/// <summary>
		/// Bounds are checked against Count for whichever list is active, and a negative or
		/// too-large index throws IndexOutOfRangeException.
		/// </summary>
		public IDocumentProperty this[int index]
		{
			get
			{
				if (index < 0 || index >= Count)
				{
					throw new IndexOutOfRangeException();
				}
				if (isBuiltIn)
				{
					string text = document.BuiltInDocumentProperties[index];
					return new DocumentProperty(document, text);
				}
				EmbeddedObjectInfo info = document.CustomDocumentProperties[index];
				return new DocumentProperty(document, info);
			}
		}

		public int Count
		{
			get
			{
				if (isBuiltIn)
				{
					return document.BuiltInDocumentProperties.Count;
				}
				return document.CustomDocumentProperties.Count;
			}
		}

		/// <summary>
		/// Uses the same culture-aware, case-insensitive match as the name indexer, so Contains is
		/// true exactly when this[name] is non-null.
		/// </summary>
		public bool Contains(string name)
		{
			if (isBuiltIn)
			{
				foreach (string text in document.BuiltInDocumentProperties)
				{
					if (string.Equals(text, name, StringComparison.CurrentCultureIgnoreCase))
					{
						return true;
					}
				}
				return false;
			}
			foreach (EmbeddedObjectInfo info in document.CustomDocumentProperties)
			{
				if (string.Equals(info.ProgId, name, StringComparison.CurrentCultureIgnoreCase))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// For the built-in list, the names are cleared and the model's ResetSession is called;
		/// ResetBuiltInValue is not called here. The custom list is simply emptied.
		/// </summary>
		public void Clear()
		{
			if (isBuiltIn)
			{
				document.BuiltInDocumentProperties.Clear();
				document.ResetSession();
				return;
			}
			document.CustomDocumentProperties.Clear();
		}

		/// <summary>
		/// Compares with OrdinalIgnoreCase, whereas the name indexer and Contains use
		/// CurrentCultureIgnoreCase; returns -1 when no entry matches.
		/// </summary>
		public int IndexOf(string name)
		{
			if (isBuiltIn)
			{
				for (int i = 0; i < document.BuiltInDocumentProperties.Count; i++)
				{
					if (string.Equals(document.BuiltInDocumentProperties[i], name, StringComparison.OrdinalIgnoreCase))
					{
						return i;
					}
				}
				return -1;
			}
			for (int j = 0; j < document.CustomDocumentProperties.Count; j++)
			{
				if (string.Equals(document.CustomDocumentProperties[j].ProgId, name, StringComparison.OrdinalIgnoreCase))
				{
					return j;
				}
			}
			return -1;
		}

		/// <summary>
		/// A missing name gives -1, which the bounds check in RemoveAt ignores, so removing an
		/// unknown name does nothing.
		/// </summary>
		public void Remove(string name)
		{
			int num = IndexOf(name);
			RemoveAt(num);
		}

		/// <summary>
		/// Sets the model field paired with the name back to an empty value: strings become empty,
		/// integers 0, booleans false and dates DateTime.MinValue. The pairing and the ordinal,
		/// case-sensitive matching are the same as in DocumentProperty, and an unmatched name
		/// changes nothing.
		/// </summary>
		internal void ResetBuiltInValue(string name)
		{
			if (string.Equals(name, "Template"))
			{
				document.Category = string.Empty;
				return;
			}
			if (string.Equals(name, "NameOfApplication"))
			{
				document.Keywords = string.Empty;
				return;
			}
			if (string.Equals(name, "Format"))
			{
				document.Format = string.Empty;
				return;
			}
			if (string.Equals(name, "Manager"))
			{
				document.Manager = string.Empty;
				return;
			}
			if (string.Equals(name, "Company"))
			{
				document.Company = string.Empty;
				return;
			}
			if (string.Equals(name, "HyperlinkBase"))
			{
				document.HyperlinkBase = string.Empty;
				return;
			}
			if (string.Equals(name, "ApplicationVersion"))
			{
				document.ContentStatus = string.Empty;
				return;
			}
			if (string.Equals(name, "Title"))
			{
				document.Title = string.Empty;
				return;
			}
			if (string.Equals(name, "Subject"))
			{
				document.Subject = string.Empty;
				return;
			}
			if (string.Equals(name, "Author"))
			{
				document.Location = string.Empty;
				return;
			}
			if (string.Equals(name, "Keywords"))
			{
				document.Author = string.Empty;
				return;
			}
			if (string.Equals(name, "Comments"))
			{
				document.Comments = string.Empty;
				return;
			}
			if (string.Equals(name, "LastSavedBy"))
			{
				document.LastSavedBy = string.Empty;
				return;
			}
			if (string.Equals(name, "Category"))
			{
				document.TemplateName = string.Empty;
				return;
			}
			if (string.Equals(name, "ContentType"))
			{
				document.AppName = string.Empty;
				return;
			}
			if (string.Equals(name, "ContentStatus"))
			{
				document.DocumentStatus = string.Empty;
				return;
			}
			if (string.Equals(name, "Language"))
			{
				document.LanguageName = string.Empty;
				return;
			}
			if (string.Equals(name, "DocumentVersion"))
			{
				document.DocumentVersion = string.Empty;
				return;
			}
			if (string.Equals(name, "TotalEditingTime"))
			{
				document.MajorVersion = 0;
				return;
			}
			if (string.Equals(name, "Pages"))
			{
				document.MinorVersion = 0;
				return;
			}
			if (string.Equals(name, "Words"))
			{
				document.BuildNumber = 0;
				return;
			}
			if (string.Equals(name, "Characters"))
			{
				document.LanguageId = 0;
				return;
			}
			if (string.Equals(name, "Security"))
			{
				document.PageCount = 0;
				return;
			}
			if (string.Equals(name, "Lines"))
			{
				document.WordCount = 0;
				return;
			}
			if (string.Equals(name, "Paragraphs"))
			{
				document.Paragraphs = 0;
				return;
			}
			if (string.Equals(name, "Slides"))
			{
				document.LineCount = 0;
				return;
			}
			if (string.Equals(name, "Notes"))
			{
				document.CharCount = 0;
				return;
			}
			if (string.Equals(name, "HiddenSlides"))
			{
				document.SlideCount = 0;
				return;
			}
			if (string.Equals(name, "MMClips"))
			{
				document.NoteCount = 0;
				return;
			}
			if (string.Equals(name, "CharactersWithSpaces"))
			{
				document.Flags = 0;
				return;
			}
			if (string.Equals(name, "RevisionNumber"))
			{
				document.RevisionText = string.Empty;
				return;
			}
			if (string.Equals(name, "ScaleCrop"))
			{
				document.HiddenSlides = false;
				return;
			}
			if (string.Equals(name, "LinksUpToDate"))
			{
				document.LinksUpToDate = false;
				return;
			}
			if (string.Equals(name, "SharedDoc"))
			{
				document.IsTemplate = false;
				return;
			}
			if (string.Equals(name, "HyperlinksChanged"))
			{
				document.HasPictures = false;
				return;
			}
			if (string.Equals(name, "LastPrinted"))
			{
				document.CreatedDate = DateTime.MinValue;
				return;
			}
			if (string.Equals(name, "CreatedDate"))
			{
				document.ModifiedDate = DateTime.MinValue;
				return;
			}
			if (string.Equals(name, "LastSavedTime"))
			{
				document.PrintedDate = DateTime.MinValue;
			}
		}

		/// <summary>
		/// Out-of-range indexes are ignored silently, unlike the int indexer, which throws.
		/// </summary>
		public void RemoveAt(int index)
		{
			if (isBuiltIn)
			{
				if (index >= 0 && index < document.BuiltInDocumentProperties.Count)
				{
					// The name is read before removal because RemoveAt shifts later entries down,
					// and it is needed afterwards to reset the matching model field.
					string name = document.BuiltInDocumentProperties[index];
					document.BuiltInDocumentProperties.RemoveAt(index);
					ResetBuiltInValue(name);
				}
				return;
			}
			if (index >= 0 && index < document.CustomDocumentProperties.Count)
			{
				// A custom entry holds its own data, so no model field is reset here.
				document.CustomDocumentProperties.RemoveAt(index);
			}
		}
	}
}
