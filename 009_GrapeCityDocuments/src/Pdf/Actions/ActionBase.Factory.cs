#nullable enable

using GrapeCity.Documents.Pdf.Spec;

namespace GrapeCity.Documents.Pdf.Actions
{
	public abstract partial class ActionBase
	{
		/// <summary>
		/// Makes the action object of an action dictionary read from a file, by its type; an
		/// action of a type without a class of its own is kept as an <see cref="ActionUnknown"/>.
		/// </summary>
		/// <summary>The action of a dictionary (see <see cref="FromPdfDict"/>).</summary>
		internal static ActionBase? Create(EldeRaDocument? doc, IPdfDict? dict) => FromPdfDict(doc, dict);

		internal static ActionBase? FromPdfDict(EldeRaDocument? doc, IPdfDict? dict)
		{
			if (dict == null)
				return null;
			switch (dict.GetName(PdfName.Std.S)?.AsString())
			{
				case "URI":
					return new ActionURI(dict);
				case "JavaScript":
					return new ActionJavaScript(dict);
				case "Sound":
					return new ActionSound(dict);
				case "SubmitForm":
					return new ActionSubmitForm(dict);
				case "ResetForm":
					return new ActionResetForm(dict);
				case "ImportData":
					return new ActionImportData(dict);
				default:
					return new ActionUnknown(dict);
			}
		}
	}
}
