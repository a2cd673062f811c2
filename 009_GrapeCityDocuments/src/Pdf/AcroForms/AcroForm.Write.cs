#nullable disable

namespace GrapeCity.Documents.Pdf.AcroForms
{
	public partial class AcroForm
	{
		/// <summary>
		/// Brings the form dictionary in line with the fields before the document is written: the
		/// Fields and CO arrays, the signature flags, and each field's entries and widgets.
		/// </summary>
		internal void PrepareForWrite()
		{
			SyncFieldArrays();
		}
	}
}
