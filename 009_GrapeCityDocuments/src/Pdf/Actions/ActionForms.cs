#nullable enable

using System.Collections.Generic;
using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Wrappers;

namespace GrapeCity.Documents.Pdf.Actions
{
	/// <summary>
	/// Base of the actions on the fields of a form (submit, reset): the fields they take (Fields:
	/// fully qualified names) and their flags (Flags).
	/// </summary>
	public abstract class ActionFormFieldsBase : ActionBase
	{
		private static readonly PdfName s_Fields = PdfName.GetOrCreate("Fields");
		private static readonly PdfName s_Flags = PdfName.GetOrCreate("Flags");

		/// <summary>The bit of Flags that makes Fields the fields left out rather than the ones taken.</summary>
		private protected const int FlagExclude = 1;

		internal ActionFormFieldsBase(IPdfDict? dict) : base(dict)
		{
		}

		private protected ActionFormFieldsBase(PdfName type) : base(type)
		{
		}

		/// <summary>
		/// Gets or sets the names of the fields the action takes (or leaves out, see
		/// <see cref="ExcludeFields"/>); empty for all fields.
		/// </summary>
		public IList<string> FieldNames
		{
			get
			{
				var names = new List<string>();
				if (m_Dict.Get<IPdfArray>(s_Fields, true) is IPdfArray fields)
				{
					foreach (var item in fields.Array)
					{
						// An entry is a name (text string) or a field dictionary, named by T.
						var value = item.Resolve();
						if (value is IPdfString s)
							names.Add(s.AsString());
						else if (value is IPdfDict d && d.GetString(PdfName.Std.T, null) is string t)
							names.Add(t);
					}
				}
				return names;
			}
			set
			{
				if (value == null || value.Count == 0)
					m_Dict.Remove(s_Fields);
				else
				{
					var array = new PdfArray(value.Count);
					foreach (var name in value)
						array.Add(PdfString.FromString(name));
					m_Dict.Set(s_Fields, array);
				}
			}
		}

		/// <summary>Gets or sets the flags of the action (Flags).</summary>
		internal int Flags
		{
			get => m_Dict.GetInt(s_Flags, 0);
			set => m_Dict.SetInt(s_Flags, value, 0);
		}

		/// <summary>Gets or sets whether the fields named are the ones left out (the Include/Exclude flag).</summary>
		public bool ExcludeFields
		{
			get => (Flags & FlagExclude) != 0;
			set => Flags = value ? Flags | FlagExclude : Flags & ~FlagExclude;
		}
	}

	/// <summary>An action that sends the values of fields of the form to a web address (SubmitForm).</summary>
	public class ActionSubmitForm : ActionFormFieldsBase
	{
		internal static readonly PdfName s_SubmitForm = PdfName.GetOrCreate("SubmitForm");

		internal ActionSubmitForm(IPdfDict? dict) : base(dict)
		{
		}

		/// <summary>Initializes a new action that submits the form to a web address.</summary>
		public ActionSubmitForm(string url) : base(s_SubmitForm)
		{
			Url = url;
		}

		private protected override PdfWrapperBase CreateForMerge(MergeDocumentsData mergeData) => new ActionSubmitForm((IPdfDict?)null);

		/// <summary>Gets or sets the address the form is sent to (F: a URL file specification).</summary>
		public string? Url
		{
			get
			{
				var f = m_Dict.Dict.TryGetValue(PdfName.Std.F, out var v) ? v?.Resolve() : null;
				if (f is IPdfString s)
					return s.AsString();
				// A file specification dictionary of the URL file system keeps the address in F.
				return (f as IPdfDict)?.GetString(PdfName.Std.F, null);
			}
			set => m_Dict.SetString(PdfName.Std.F, value);
		}
	}

	/// <summary>An action that sets the fields of the form back to their default values (ResetForm).</summary>
	public class ActionResetForm : ActionFormFieldsBase
	{
		internal static readonly PdfName s_ResetForm = PdfName.GetOrCreate("ResetForm");

		internal ActionResetForm(IPdfDict? dict) : base(dict)
		{
		}

		/// <summary>Initializes a new action that resets all fields of the form.</summary>
		public ActionResetForm() : base(s_ResetForm)
		{
		}

		private protected override PdfWrapperBase CreateForMerge(MergeDocumentsData mergeData) => new ActionResetForm((IPdfDict?)null);
	}

	/// <summary>An action that reads field values into the form from a file (ImportData: an FDF file).</summary>
	public class ActionImportData : ActionBase
	{
		internal static readonly PdfName s_ImportData = PdfName.GetOrCreate("ImportData");

		internal ActionImportData(IPdfDict? dict) : base(dict)
		{
		}

		/// <summary>Initializes a new action that imports the form data of a file.</summary>
		public ActionImportData(string fileName) : base(s_ImportData)
		{
			FileName = fileName;
		}

		private protected override PdfWrapperBase CreateForMerge(MergeDocumentsData mergeData) => new ActionImportData((IPdfDict?)null);

		/// <summary>Gets or sets the file the data is read from (F: a file name or a file specification).</summary>
		public string? FileName
		{
			get
			{
				var f = m_Dict.Dict.TryGetValue(PdfName.Std.F, out var v) ? v?.Resolve() : null;
				if (f is IPdfString s)
					return s.AsString();
				return (f as IPdfDict)?.GetString(PdfName.Std.F, null);
			}
			set => m_Dict.SetString(PdfName.Std.F, value);
		}
	}
}
