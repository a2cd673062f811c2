/*
 * Gives a field entering a collection owned by an AcroForm that form's document.
 */
#nullable enable

namespace GrapeCity.Documents.Pdf.AcroForms
{
	public partial class FieldCollection
	{
		partial void SetOwnerDoc(Field item)
		{
			if (m_Owner is AcroForm form)
				item.SetDoc(form.Doc);
		}
	}
}
