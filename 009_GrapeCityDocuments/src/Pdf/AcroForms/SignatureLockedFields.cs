#nullable enable

using System;
using System.Collections.Generic;
using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Wrappers;

namespace GrapeCity.Documents.Pdf.AcroForms
{
	/// <summary>Which fields a signature locks (the Action entry of a signature field lock dictionary).</summary>
	public enum SignatureLockedFieldsAction
	{
		/// <summary>All fields of the document (Action /All).</summary>
		All,
		/// <summary>Only the fields named in <see cref="SignatureLockedFields.FieldNames"/> (Action /Include).</summary>
		Include,
		/// <summary>All fields but those named in <see cref="SignatureLockedFields.FieldNames"/> (Action /Exclude).</summary>
		Exclude,
	}

	/// <summary>
	/// The signature field lock dictionary (PDF 32000-1, 12.7.4.5, table 233): the fields that are locked
	/// (made read-only) once the signature field is signed.
	/// </summary>
	public class SignatureLockedFields : PdfDictWrapper
	{
		internal static readonly PdfName SigFieldLock = PdfName.GetOrCreate("SigFieldLock");
		internal static readonly PdfName AllName = PdfName.GetOrCreate("All");
		internal static readonly PdfName IncludeName = PdfName.GetOrCreate("Include");
		internal static readonly PdfName ExcludeName = PdfName.GetOrCreate("Exclude");

		internal SignatureLockedFields(IPdfDict dict) : base(dict)
		{
		}

		/// <summary>Initializes a new lock dictionary that locks all fields.</summary>
		public SignatureLockedFields() : base(new PdfDict())
		{
			m_PdfObject.Set(PdfName.Std.Type, SigFieldLock);
			m_PdfObject.Set(PdfName.Std.Action, AllName);
		}

		/// <summary>Initializes a new lock dictionary with the action and the names of the fields it names.</summary>
		public SignatureLockedFields(SignatureLockedFieldsAction action, params string[] fieldNames) : this()
		{
			Action = action;
			FieldNames = fieldNames;
		}

		/// <summary>Gets or sets which fields are locked; a missing or unknown Action reads as <see cref="SignatureLockedFieldsAction.All"/>.</summary>
		public SignatureLockedFieldsAction Action
		{
			get
			{
				var n = m_PdfObject.Get<PdfName>(PdfName.Std.Action, true);
				if (n == IncludeName)
					return SignatureLockedFieldsAction.Include;
				if (n == ExcludeName)
					return SignatureLockedFieldsAction.Exclude;
				return SignatureLockedFieldsAction.All;
			}
			set
			{
				PdfName n = value switch
				{
					SignatureLockedFieldsAction.Include => IncludeName,
					SignatureLockedFieldsAction.Exclude => ExcludeName,
					_ => AllName,
				};
				m_PdfObject.Set(PdfName.Std.Action, n);
			}
		}

		/// <summary>
		/// Gets or sets the fully qualified names of the fields the action applies to (the Fields array;
		/// required for Include and Exclude). Never null when read: an empty array for a missing entry.
		/// </summary>
		public string[] FieldNames
		{
			get => m_PdfObject.GetStringArray(PdfName.Std.Fields, true) ?? Array.Empty<string>();
			set => m_PdfObject.SetStringArray(PdfName.Std.Fields, value == null || value.Length == 0 ? null! : value, true);
		}

		/// <summary>Whether the field with this fully qualified name is locked.</summary>
		public bool Locks(string? fullName)
		{
			var action = Action;
			if (action == SignatureLockedFieldsAction.All)
				return true;
			bool named = fullName != null && Array.IndexOf(FieldNames, fullName) >= 0;
			return action == SignatureLockedFieldsAction.Include ? named : !named;
		}

		/// <summary>
		/// Calls the action for each terminal field in the tree of fields that this dictionary locks
		/// (fields are matched on their fully qualified names; group fields are walked, not passed).
		/// </summary>
		internal void ForEach(FieldCollection fields, Action<Field> action)
		{
			if (fields == null || action == null)
				return;
			var stack = new Stack<Field>();
			for (int i = fields.Count - 1; i >= 0; i--)
				stack.Push(fields[i]);
			while (stack.Count > 0)
			{
				var f = stack.Pop();
				if (f is GroupField || f.Children.Count > 0)
				{
					for (int i = f.Children.Count - 1; i >= 0; i--)
						stack.Push(f.Children[i]);
					if (f is GroupField)
						continue;
				}
				if (Locks(f.FullName))
					action(f);
			}
		}
	}
}
