/*
 * Represents one document property as a view over the workbook model, in one of two modes chosen
 * by the constructor. A built-in property holds only its name; its type and its model field are
 * found by name through GetPropertyType, GetBuiltInValue and SetBuiltInValue. A custom property
 * wraps an EmbeddedObjectInfo whose Data holds the value and whose Storage records its kind. A
 * custom property marked as linked reads a worksheet cell named by a defined name in the cell map
 * instead of its stored data. Apart from propertyType, nothing is cached here, so each read goes
 * to the model.
 */
using System;

namespace GrapeCity.Documents.Excel
{
	internal class DocumentProperty : IDocumentProperty
	{
		private IWorkbookDocument document;

		/// <summary>
		/// Set only by the custom-property constructor and left null for built-in instances; every
		/// member that reads it checks isBuiltIn first.
		/// </summary>
		private EmbeddedObjectInfo info;

		private string propertyName;

		/// <summary>
		/// Cached type; for custom properties both the Value setter and, when the property is
		/// linked, the Type getter overwrite it.
		/// </summary>
		private PropertyType propertyType;

		private bool isBuiltIn;

		/// <summary>
		/// Wraps a custom property: the name comes from ProgId and the type from Storage, with
		/// Int32 mapping to Number and Double to Double. A Storage value outside the five cases
		/// leaves propertyType at its default.
		/// </summary>
		internal DocumentProperty(IWorkbookDocument document, EmbeddedObjectInfo info)
		{
			this.document = document;
			this.info = info;
			propertyName = info.ProgId;
			switch (this.info.Storage)
			{
				case PropertyValueType.Int32:
					propertyType = PropertyType.Number;
					break;
				case PropertyValueType.Boolean:
					propertyType = PropertyType.Boolean;
					break;
				case PropertyValueType.DateTime:
					propertyType = PropertyType.DateTime;
					break;
				case PropertyValueType.String:
					propertyType = PropertyType.String;
					break;
				case PropertyValueType.Double:
					propertyType = PropertyType.Double;
					break;
			}
			isBuiltIn = false;
		}

		/// <summary>
		/// Wraps a built-in property by name; the type comes from the fixed name table, not from
		/// the current value.
		/// </summary>
		internal DocumentProperty(IWorkbookDocument document, string name)
		{
			this.document = document;
			propertyName = name;
			propertyType = GetPropertyType(propertyName);
			isBuiltIn = true;
		}

		/// <summary>
		/// Chooses the type by ordinal, case-sensitive comparison against four name groups, so
		/// names must be spelled exactly as listed. Any other name falls through to String; for
		/// example, RevisionNumber is in no group and gets String, which matches the string field
		/// it is stored in.
		/// </summary>
		internal PropertyType GetPropertyType(string name)
		{
			if (string.Equals(name, "Template") || string.Equals(name, "NameOfApplication") || string.Equals(name, "Format") || string.Equals(name, "Manager") || string.Equals(name, "Company") || string.Equals(name, "HyperlinkBase") || string.Equals(name, "ApplicationVersion") || string.Equals(name, "Title") || string.Equals(name, "Subject") || string.Equals(name, "Author") || string.Equals(name, "Keywords") || string.Equals(name, "Comments") || string.Equals(name, "LastSavedBy") || string.Equals(name, "Category") || string.Equals(name, "ContentType") || string.Equals(name, "ContentStatus") || string.Equals(name, "Language") || string.Equals(name, "DocumentVersion"))
			{
				return PropertyType.String;
			}
			if (string.Equals(name, "TotalEditingTime") || string.Equals(name, "Pages") || string.Equals(name, "Words") || string.Equals(name, "Characters") || string.Equals(name, "Security") || string.Equals(name, "Lines") || string.Equals(name, "Paragraphs") || string.Equals(name, "Slides") || string.Equals(name, "Notes") || string.Equals(name, "HiddenSlides") || string.Equals(name, "MMClips") || string.Equals(name, "CharactersWithSpaces"))
			{
				return PropertyType.Number;
			}
			if (string.Equals(name, "ScaleCrop") || string.Equals(name, "LinksUpToDate") || string.Equals(name, "SharedDoc") || string.Equals(name, "HyperlinksChanged"))
			{
				return PropertyType.Boolean;
			}
			if (string.Equals(name, "LastPrinted") || string.Equals(name, "CreatedDate") || string.Equals(name, "LastSavedTime"))
			{
				return PropertyType.DateTime;
			}
			return PropertyType.String;
		}

		/// <summary>
		/// Returns the boxed model field paired with the name, using the same pairing as the typed
		/// members of BuiltInDocumentPropertyCollection; for example, Pages reads MinorVersion. An
		/// unmatched name, including one that differs only in case, returns null.
		/// </summary>
		internal object? GetBuiltInValue(string name)
		{
			if (string.Equals(name, "Template"))
			{
				return document.Category;
			}
			if (string.Equals(name, "NameOfApplication"))
			{
				return document.Keywords;
			}
			if (string.Equals(name, "Format"))
			{
				return document.Format;
			}
			if (string.Equals(name, "Manager"))
			{
				return document.Manager;
			}
			if (string.Equals(name, "Company"))
			{
				return document.Company;
			}
			if (string.Equals(name, "HyperlinkBase"))
			{
				return document.HyperlinkBase;
			}
			if (string.Equals(name, "ApplicationVersion"))
			{
				return document.ContentStatus;
			}
			if (string.Equals(name, "Title"))
			{
				return document.Title;
			}
			if (string.Equals(name, "Subject"))
			{
				return document.Subject;
			}
			if (string.Equals(name, "Author"))
			{
				return document.Location;
			}
			if (string.Equals(name, "Keywords"))
			{
				return document.Author;
			}
			if (string.Equals(name, "Comments"))
			{
				return document.Comments;
			}
			if (string.Equals(name, "LastSavedBy"))
			{
				return document.LastSavedBy;
			}
			if (string.Equals(name, "Category"))
			{
				return document.TemplateName;
			}
			if (string.Equals(name, "ContentType"))
			{
				return document.AppName;
			}
			if (string.Equals(name, "ContentStatus"))
			{
				return document.DocumentStatus;
			}
			if (string.Equals(name, "Language"))
			{
				return document.LanguageName;
			}
			if (string.Equals(name, "DocumentVersion"))
			{
				return document.DocumentVersion;
			}
			if (string.Equals(name, "TotalEditingTime"))
			{
				return document.MajorVersion;
			}
			if (string.Equals(name, "Pages"))
			{
				return document.MinorVersion;
			}
			if (string.Equals(name, "Words"))
			{
				return document.BuildNumber;
			}
			if (string.Equals(name, "Characters"))
			{
				return document.LanguageId;
			}
			if (string.Equals(name, "Security"))
			{
				return document.PageCount;
			}
			if (string.Equals(name, "Lines"))
			{
				return document.WordCount;
			}
			if (string.Equals(name, "Paragraphs"))
			{
				return document.Paragraphs;
			}
			if (string.Equals(name, "Slides"))
			{
				return document.LineCount;
			}
			if (string.Equals(name, "Notes"))
			{
				return document.CharCount;
			}
			if (string.Equals(name, "HiddenSlides"))
			{
				return document.SlideCount;
			}
			if (string.Equals(name, "MMClips"))
			{
				return document.NoteCount;
			}
			if (string.Equals(name, "CharactersWithSpaces"))
			{
				return document.Flags;
			}
			if (string.Equals(name, "RevisionNumber"))
			{
				return document.RevisionText;
			}
			if (string.Equals(name, "ScaleCrop"))
			{
				return document.HiddenSlides;
			}
			if (string.Equals(name, "LinksUpToDate"))
			{
				return document.LinksUpToDate;
			}
			if (string.Equals(name, "SharedDoc"))
			{
				return document.IsTemplate;
			}
			if (string.Equals(name, "HyperlinksChanged"))
			{
				return document.HasPictures;
			}
			if (string.Equals(name, "LastPrinted"))
			{
				return document.CreatedDate;
			}
			if (string.Equals(name, "CreatedDate"))
			{
				return document.ModifiedDate;
			}
			if (string.Equals(name, "LastSavedTime"))
			{
				return document.PrintedDate;
			}
			return null;
		}

		/// <summary>
		/// Writes the value to the model field paired with the name by casting it to that field's
		/// type. Unboxing needs the exact type, so passing 5L for Pages throws
		/// InvalidCastException, and passing null for a number, bool or date field throws
		/// NullReferenceException; null for a string field is stored as null. An unmatched name
		/// does nothing.
		/// </summary>
		internal void SetBuiltInValue(string name, object? value)
		{
			if (string.Equals(name, "Template"))
			{
				document.Category = (string)value;
				return;
			}
			if (string.Equals(name, "NameOfApplication"))
			{
				document.Keywords = (string)value;
				return;
			}
			if (string.Equals(name, "Format"))
			{
				document.Format = (string)value;
				return;
			}
			if (string.Equals(name, "Manager"))
			{
				document.Manager = (string)value;
				return;
			}
			if (string.Equals(name, "Company"))
			{
				document.Company = (string)value;
				return;
			}
			if (string.Equals(name, "HyperlinkBase"))
			{
				document.HyperlinkBase = (string)value;
				return;
			}
			if (string.Equals(name, "ApplicationVersion"))
			{
				document.ContentStatus = (string)value;
				return;
			}
			if (string.Equals(name, "Title"))
			{
				document.Title = (string)value;
				return;
			}
			if (string.Equals(name, "Subject"))
			{
				document.Subject = (string)value;
				return;
			}
			if (string.Equals(name, "Author"))
			{
				document.Location = (string)value;
				return;
			}
			if (string.Equals(name, "Keywords"))
			{
				document.Author = (string)value;
				return;
			}
			if (string.Equals(name, "Comments"))
			{
				document.Comments = (string)value;
				return;
			}
			if (string.Equals(name, "LastSavedBy"))
			{
				document.LastSavedBy = (string)value;
				return;
			}
			if (string.Equals(name, "Category"))
			{
				document.TemplateName = (string)value;
				return;
			}
			if (string.Equals(name, "ContentType"))
			{
				document.AppName = (string)value;
				return;
			}
			if (string.Equals(name, "ContentStatus"))
			{
				document.DocumentStatus = (string)value;
				return;
			}
			if (string.Equals(name, "Language"))
			{
				document.LanguageName = (string)value;
				return;
			}
			if (string.Equals(name, "DocumentVersion"))
			{
				document.DocumentVersion = (string)value;
				return;
			}
			if (string.Equals(name, "TotalEditingTime"))
			{
				document.MajorVersion = (int)value;
				return;
			}
			if (string.Equals(name, "Pages"))
			{
				document.MinorVersion = (int)value;
				return;
			}
			if (string.Equals(name, "Words"))
			{
				document.BuildNumber = (int)value;
				return;
			}
			if (string.Equals(name, "Characters"))
			{
				document.LanguageId = (int)value;
				return;
			}
			if (string.Equals(name, "Security"))
			{
				document.PageCount = (int)value;
				return;
			}
			if (string.Equals(name, "Lines"))
			{
				document.WordCount = (int)value;
				return;
			}
			if (string.Equals(name, "Paragraphs"))
			{
				document.Paragraphs = (int)value;
				return;
			}
			if (string.Equals(name, "Slides"))
			{
				document.LineCount = (int)value;
				return;
			}
			if (string.Equals(name, "Notes"))
			{
				document.CharCount = (int)value;
				return;
			}
			if (string.Equals(name, "HiddenSlides"))
			{
				document.SlideCount = (int)value;
				return;
			}
			if (string.Equals(name, "MMClips"))
			{
				document.NoteCount = (int)value;
				return;
			}
			if (string.Equals(name, "CharactersWithSpaces"))
			{
				document.Flags = (int)value;
				return;
			}
			if (string.Equals(name, "RevisionNumber"))
			{
				document.RevisionText = (string)value;
				return;
			}
			if (string.Equals(name, "ScaleCrop"))
			{
				document.HiddenSlides = (bool)value;
				return;
			}
			if (string.Equals(name, "LinksUpToDate"))
			{
				document.LinksUpToDate = (bool)value;
				return;
			}
			if (string.Equals(name, "SharedDoc"))
			{
				document.IsTemplate = (bool)value;
				return;
			}
			if (string.Equals(name, "HyperlinksChanged"))
			{
				document.HasPictures = (bool)value;
				return;
			}
			if (string.Equals(name, "LastPrinted"))
			{
				document.CreatedDate = (DateTime)value;
				return;
			}
			if (string.Equals(name, "CreatedDate"))
			{
				document.ModifiedDate = (DateTime)value;
				return;
			}
			if (string.Equals(name, "LastSavedTime"))
			{
				document.PrintedDate = (DateTime)value;
			}
		}

		public string Name
		{
			get
			{
				return propertyName;
			}
		}

		/// <summary>
		/// Built-in values come from the model by name, linked custom values from a cell, and
		/// unlinked custom values from the stored data.
		/// </summary>
		public object? Value
		{
			get
			{
				if (isBuiltIn)
				{
					return GetBuiltInValue(propertyName);
				}
				if (LinkToContent)
				{
					// When the defined name cannot be found, the getter falls back to the stored
					// data instead of reading a cell.
					if (document.CellMap.DefinedNames[LinkSource] == null)
					{
						return info.Data;
					}
					string text = document.CellMap.DefinedNames[LinkSource].Text;
					// A reference that contains #REF! anywhere returns that error text instead of
					// a cell value.
					if (text.Contains("#REF!"))
					{
						return "#REF!";
					}
					// Strips one leading double quote and, only when there is also one at the end,
					// one trailing quote; for example, "Sheet1!B2" becomes Sheet1!B2 before the
					// sheet name is split off.
					if (text.StartsWith("\""))
					{
						text = text.Substring(1);
						if (text.EndsWith("\""))
						{
							text = text.Substring(0, text.Length - 1);
						}
					}
					// Text without '!' has no sheet and returns null. The sheet name is everything
					// before the first '!' and is compared case-sensitively with each worksheet
					// name. A quoted name such as 'My Sheet'!A1 has its apostrophes removed.
					int num = text.IndexOf('!');
					if (num >= 0)
					{
						string sheetName = text.Substring(0, num);
						if (sheetName.Length >= 2 && sheetName.StartsWith("'") && sheetName.EndsWith("'"))
						{
							sheetName = sheetName.Substring(1, sheetName.Length - 2).Replace("''", "'");
						}
						// The whole text, sheet prefix included, is parsed, and its Row and Column
						// are read from the first worksheet whose name equals sheetName exactly.
						CellRange5 range = CellRange5.Parse(text);
						foreach (IWorksheet2 worksheet in document.Worksheets)
						{
							if (worksheet.Name.Equals(sheetName))
							{
								return worksheet.GetCellValue(range.Row, range.Column, false, true);
							}
						}
					}
					// Also reached when no worksheet name matches.
					return null;
				}
				return info.Data;
			}
			// Built-in writes go to the model field, and assignments to a linked custom property
			// are ignored, because the getter reads a cell for them.
			set
			{
				if (isBuiltIn)
				{
					SetBuiltInValue(propertyName, value);
					return;
				}
				if (!LinkToContent)
				{
					// Data is always replaced, but Storage and propertyType change only for
					// string, DateTime, int, double and bool, tested in that order. A null, long
					// or float value is stored while both keep their previous kind, so setting 3.5
					// gives Double for both, but setting 3L leaves the old kind in place.
					info.Data = value;
					if (value is string)
					{
						propertyType = PropertyType.String;
						info.Storage = PropertyValueType.String;
						return;
					}
					if (value is DateTime)
					{
						propertyType = PropertyType.DateTime;
						info.Storage = PropertyValueType.DateTime;
						return;
					}
					if (value is int)
					{
						propertyType = PropertyType.Number;
						info.Storage = PropertyValueType.Int32;
						return;
					}
					if (value is double)
					{
						propertyType = PropertyType.Double;
						info.Storage = PropertyValueType.Double;
						return;
					}
					if (value is bool)
					{
						propertyType = PropertyType.Boolean;
						info.Storage = PropertyValueType.Boolean;
					}
				}
			}
		}

		/// <summary>
		/// Built-in properties are never linked; custom ones report the stored IsLinked flag.
		/// </summary>
		public bool LinkToContent
		{
			get
			{
				if (isBuiltIn)
				{
					return false;
				}
				return info.IsLinked;
			}
		}

		/// <summary>
		/// For a linked custom property this is the defined-name key that Value looks up in the
		/// cell map; built-in properties return null.
		/// </summary>
		public string LinkSource
		{
			get
			{
				if (isBuiltIn)
				{
					return null;
				}
				return info.Path;
			}
		}

		/// <summary>
		/// For a linked custom property, each read evaluates Value, which walks the worksheets, and
		/// caches the kind of the result. A null or other-typed result keeps the previous type,
		/// which at first comes from Storage.
		/// </summary>
		public PropertyType Type
		{
			get
			{
				if (!isBuiltIn && LinkToContent)
				{
					object obj = Value;
					if (obj is string)
					{
						propertyType = PropertyType.String;
					}
					else if (obj is DateTime)
					{
						propertyType = PropertyType.DateTime;
					}
					else if (obj is int)
					{
						propertyType = PropertyType.Number;
					}
					else if (obj is double)
					{
						propertyType = PropertyType.Double;
					}
					else if (obj is bool)
					{
						propertyType = PropertyType.Boolean;
					}
				}
				return propertyType;
			}
		}
	}
}
