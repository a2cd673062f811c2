/*
 * Exposes the built-in document properties as typed members that read and write fields of the
 * workbook model, and keeps the model's BuiltInDocumentProperties name list in step with them.
 * Each setter stores the value first and then calls EnsureListed with the property's name, so the
 * inherited indexer, Count, IndexOf and RemoveAt can find it; getters never touch the list. The
 * names passed to EnsureListed are the same strings that DocumentProperty and
 * DocumentPropertyCollection match on. Several names are backed by a model field with a different
 * name, for example Pages by MinorVersion.
 */
using System;

#nullable enable

namespace GrapeCity.Documents.Excel
{
	internal class BuiltInDocumentPropertyCollection : DocumentPropertyCollection, IBuiltInDocumentPropertyCollection
	{
		/// <summary>
		/// The workbook's model, the same object the base class holds, so values set here are what
		/// DocumentProperty later reads by name.
		/// </summary>
		private IWorkbookDocument document;


		/// <summary>
		/// Passing true makes every inherited member work on the built-in name list rather than on
		/// the custom property list.
		/// </summary>
		internal BuiltInDocumentPropertyCollection(Workbook workbook) : base(workbook, true)
		{
			document = workbook.Model;
		}

		/// <summary>
		/// Appends the name only when no exact-match entry exists, so setting a property repeatedly
		/// leaves one entry, placed where it was first set. Setting a null value still lists the
		/// name.
		/// </summary>
		private void EnsureListed(string name)
		{
			if (!document.BuiltInDocumentProperties.Contains(name))
			{
				document.BuiltInDocumentProperties.Add(name);
			}
		}

		public string? Manager
		{
			get
			{
				return document.Manager;
			}
			set
			{
				document.Manager = value;
				EnsureListed("Manager");
			}
		}

		public string? NameOfApplication
		{
			get
			{
				return document.Keywords;
			}
			set
			{
				document.Keywords = value;
				EnsureListed("NameOfApplication");
			}
		}

		/// <summary>
		/// Stored in the model's MinorVersion field; GetBuiltInValue and ResetBuiltInValue pair
		/// Pages with the same field.
		/// </summary>
		public int Pages
		{
			get
			{
				return document.MinorVersion;
			}
			set
			{
				document.MinorVersion = value;
				EnsureListed("Pages");
			}
		}

		public string? RevisionNumber
		{
			get
			{
				return document.RevisionText;
			}
			set
			{
				document.RevisionText = value;
				EnsureListed("RevisionNumber");
			}
		}

		public string? Template
		{
			get
			{
				return document.Category;
			}
			set
			{
				document.Category = value;
				EnsureListed("Template");
			}
		}

		public string? Title
		{
			get
			{
				return document.Title;
			}
			set
			{
				document.Title = value;
				EnsureListed("Title");
			}
		}

		public int TotalEditingTime
		{
			get
			{
				return document.MajorVersion;
			}
			set
			{
				document.MajorVersion = value;
				EnsureListed("TotalEditingTime");
			}
		}

		public string? ApplicationVersion
		{
			get
			{
				return document.ContentStatus;
			}
			set
			{
				document.ContentStatus = value;
				EnsureListed("ApplicationVersion");
			}
		}

		public string? DocumentVersion
		{
			get
			{
				return document.DocumentVersion;
			}
			set
			{
				document.DocumentVersion = value;
				EnsureListed("DocumentVersion");
			}
		}

		public bool ScaleCrop
		{
			get
			{
				return document.HiddenSlides;
			}
			set
			{
				document.HiddenSlides = value;
				EnsureListed("ScaleCrop");
			}
		}

		public string? Subject
		{
			get
			{
				return document.Subject;
			}
			set
			{
				document.Subject = value;
				EnsureListed("Subject");
			}
		}

		/// <summary>
		/// Backed by PrintedDate, while LastPrinted uses CreatedDate and CreatedDate uses
		/// ModifiedDate.
		/// </summary>
		public DateTime LastSavedTime
		{
			get
			{
				return document.PrintedDate;
			}
			set
			{
				document.PrintedDate = value;
				EnsureListed("LastSavedTime");
			}
		}

		public string? LastSavedBy
		{
			get
			{
				return document.LastSavedBy;
			}
			set
			{
				document.LastSavedBy = value;
				EnsureListed("LastSavedBy");
			}
		}

		public DateTime LastPrinted
		{
			get
			{
				return document.CreatedDate;
			}
			set
			{
				document.CreatedDate = value;
				EnsureListed("LastPrinted");
			}
		}

		public string? Language
		{
			get
			{
				return document.LanguageName;
			}
			set
			{
				document.LanguageName = value;
				EnsureListed("Language");
			}
		}

		/// <summary>
		/// Author reads and writes the model's Location field, and Keywords further down reads and
		/// writes the model's Author field.
		/// </summary>
		public string? Author
		{
			get
			{
				return document.Location;
			}
			set
			{
				document.Location = value;
				EnsureListed("Author");
			}
		}

		public string? Comments
		{
			get
			{
				return document.Comments;
			}
			set
			{
				document.Comments = value;
				EnsureListed("Comments");
			}
		}

		public string? Category
		{
			get
			{
				return document.TemplateName;
			}
			set
			{
				document.TemplateName = value;
				EnsureListed("Category");
			}
		}

		public string? ContentType
		{
			get
			{
				return document.AppName;
			}
			set
			{
				document.AppName = value;
				EnsureListed("ContentType");
			}
		}

		public string? ContentStatus
		{
			get
			{
				return document.DocumentStatus;
			}
			set
			{
				document.DocumentStatus = value;
				EnsureListed("ContentStatus");
			}
		}

		public string? Company
		{
			get
			{
				return document.Company;
			}
			set
			{
				document.Company = value;
				EnsureListed("Company");
			}
		}

		public string? HyperlinkBase
		{
			get
			{
				return document.HyperlinkBase;
			}
			set
			{
				document.HyperlinkBase = value;
				EnsureListed("HyperlinkBase");
			}
		}

		public DateTime CreatedDate
		{
			get
			{
				return document.ModifiedDate;
			}
			set
			{
				document.ModifiedDate = value;
				EnsureListed("CreatedDate");
			}
		}

		public string? Keywords
		{
			get
			{
				return document.Author;
			}
			set
			{
				document.Author = value;
				EnsureListed("Keywords");
			}
		}

		public bool LinksUpToDate
		{
			get
			{
				return document.LinksUpToDate;
			}
			set
			{
				document.LinksUpToDate = value;
				EnsureListed("LinksUpToDate");
			}
		}

		public int Words
		{
			get
			{
				return document.BuildNumber;
			}
			set
			{
				document.BuildNumber = value;
				EnsureListed("Words");
			}
		}
	}
}
