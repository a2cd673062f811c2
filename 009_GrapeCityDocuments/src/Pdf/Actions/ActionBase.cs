#nullable enable

using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Wrappers;

namespace GrapeCity.Documents.Pdf.Actions
{
	/// <summary>
	/// Base class of actions (PDF 1.7, 12.6): a dictionary with Type Action and the action type in
	/// S; what it does is given by the other entries of each type.
	/// </summary>
	public abstract partial class ActionBase : DocAction, IPdfDict
	{
		/// <summary>The dictionary of the action.</summary>
		private protected IPdfDict m_Dict;

		internal ActionBase(IPdfDict? dict)
		{
			m_Dict = dict ?? new PdfDict();
		}

		/// <summary>Makes a new action dictionary of an action type.</summary>
		private protected ActionBase(PdfName type) : this((IPdfDict?)null)
		{
			m_Dict.Set(PdfName.Std.Type, PdfName.Std.Action);
			m_Dict.Set(PdfName.Std.S, type);
		}

		public override IPdfObject PdfObject
		{
			get => m_Dict;
			internal set => m_Dict = (IPdfDict)value;
		}

		/// <summary>An action without entries is not written.</summary>
		internal override bool Empty => m_Dict == null || m_Dict.Dict.Count == 0;

		System.Collections.Generic.IDictionary<PdfName, IPdfObject> IPdfDict.Dict => m_Dict.Dict;

		bool IPdfDict.Changed
		{
			get => m_Dict.Changed;
			set => m_Dict.Changed = value;
		}

		/// <summary>Gets the action type (S).</summary>
		internal string? ActionType => m_Dict.GetName(PdfName.Std.S)?.AsString();
	}

	/// <summary>An action that opens a web address (URI).</summary>
	public class ActionURI : ActionBase
	{
		private static readonly PdfName s_URI = PdfName.GetOrCreate("URI");

		internal ActionURI(IPdfDict? dict) : base(dict)
		{
		}

		/// <summary>Initializes a new action that opens a web address.</summary>
		public ActionURI(string uri) : base(s_URI)
		{
			URI = uri;
		}

		private protected override PdfWrapperBase CreateForMerge(MergeDocumentsData mergeData) => new ActionURI((IPdfDict?)null);

		/// <summary>Gets or sets the web address (URI, 7-bit ASCII).</summary>
		public string? URI
		{
			get => m_Dict.GetString(s_URI, null);
			set => m_Dict.SetString(s_URI, value);
		}
	}

	/// <summary>An action that runs a script (JS, text or a stream).</summary>
	public class ActionJavaScript : ActionBase
	{
		private static readonly PdfName s_JS = PdfName.GetOrCreate("JS");

		internal ActionJavaScript(IPdfDict? dict) : base(dict)
		{
		}

		/// <summary>Initializes a new action that runs a script.</summary>
		public ActionJavaScript(string script) : base(PdfName.Std.JavaScript)
		{
			JavaScript = script;
		}

		/// <summary>Makes the action of a script action dictionary read from a file.</summary>
		internal static ActionJavaScript Create(EldeRaDocument doc, IPdfDict dict) => new ActionJavaScript(dict);

		private protected override PdfWrapperBase CreateForMerge(MergeDocumentsData mergeData) => new ActionJavaScript((IPdfDict?)null);

		/// <summary>Gets or sets the script text (JS).</summary>
		public string? JavaScript
		{
			get => m_Dict.GetString(s_JS, null);
			set => m_Dict.SetString(s_JS, value);
		}
	}
}
