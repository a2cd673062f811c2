/*
 * Creates fields of each kind with Field.Create and checks the values the form data export reads
 * from them. PdfValue comes from V. GetDefaultPdfValue falls back to DV, then to empty text for
 * text and choice fields, or to null for a check box. The tests also check that a page's Annots
 * resolve to the widgets its fields already made, and that kids inherit their parent's type and
 * value. Field builds a dictionary that is both a widget and a field. Text reads a string or a
 * name as text and returns null for anything else.
 */
using System.Text;
using GrapeCity.Documents.Pdf;
using GrapeCity.Documents.Pdf.AcroForms;
using GrapeCity.Documents.Pdf.Spec;
using Xunit;

namespace GrapeCity.Documents.Tests.Pdf.Forms
{
    /// <summary>The values the form data export reads from each kind of field.</summary>
    public class FormValueTests
    {
        static PdfString S(string s) => new PdfString(Encoding.ASCII.GetBytes(s));
        static PdfName N(string s) => PdfName.GetOrCreate(s);

        /// <summary>
        /// Ff is written only when it is non-zero, and V only when one is given, so the tests can
        /// build fields that lack these entries.
        /// </summary>
        static PdfDict Field(string ft, string name, IPdfObject v = null, int ff = 0)
        {
            var d = new PdfDict();
            d.Set(N("Type"), N("Annot"));
            d.Set(N("Subtype"), N("Widget"));
            d.Set(N("FT"), N(ft));
            d.Set(N("T"), S(name));
            if (v != null)
                d.Set(N("V"), v);
            if (ff != 0)
                d.Set(N("Ff"), new PdfNumber(ff));
            return d;
        }

        static string Text(IPdfObject o) => o is IPdfString s ? s.AsString() : (o as IPdfName)?.AsString();

        [Fact]
        public void ValuesComeFromVThenDVThenTheEmptyValueOfTheKind()
        {
            var doc = new EldeRaDocument();

            // A filled text field gives its V; one without V its DV, else the empty text.
            var name = GrapeCity.Documents.Pdf.AcroForms.Field.Create(doc, Field("Tx", "FullName", S("Jane Smith")), null);
            Assert.Equal("Jane Smith", Text(name.PdfValue));
            var email = GrapeCity.Documents.Pdf.AcroForms.Field.Create(doc, Field("Tx", "Email"), null);
            // Without V, PdfValue is null; only GetDefaultPdfValue yields the empty text.
            Assert.Null(email.PdfValue);
            Assert.Equal("", Text(email.GetDefaultPdfValue()));
            var withDefault = Field("Tx", "City");
            withDefault.Set(N("DV"), S("Oslo"));
            Assert.Equal("Oslo", Text(GrapeCity.Documents.Pdf.AcroForms.Field.Create(doc, withDefault, null).GetDefaultPdfValue()));

            // A check box that is off has the name Off; one without V has no value to export.
            var terms = GrapeCity.Documents.Pdf.AcroForms.Field.Create(doc, Field("Btn", "AcceptTerms", N("Off")), null);
            Assert.IsType<CheckBoxField>(terms);
            Assert.Equal("Off", Text(terms.PdfValue));
            // A Btn with no V and no DV has null as its default value, not Off.
            Assert.Null(GrapeCity.Documents.Pdf.AcroForms.Field.Create(doc, Field("Btn", "Other"), null).GetDefaultPdfValue());

            // A radio group keeps its value on the parent; its kids without T are widgets, not fields.
            var radio = new PdfDict();
            radio.Set(N("FT"), N("Btn"));
            // 49152 sets both 1 << 14 and 1 << 15, and the 1 << 15 bit makes the field a
            // RadioButtonField.
            radio.Set(N("Ff"), new PdfNumber(49152));
            radio.Set(N("T"), S("ContactBy"));
            radio.Set(N("V"), N("Phone"));
            var w1 = new PdfDict();
            w1.Set(N("Subtype"), N("Widget"));
            var w2 = new PdfDict();
            w2.Set(N("Subtype"), N("Widget"));
            radio.Set(N("Kids"), new PdfArray(w1, w2));
            var contact = GrapeCity.Documents.Pdf.AcroForms.Field.Create(doc, radio, null);
            Assert.IsType<RadioButtonField>(contact);
            // Kids with no T count as widgets, so Children stays empty and both kids appear in
            // Widgets.
            Assert.Empty(contact.Children);
            Assert.Equal(2, contact.Widgets.Count);
            Assert.Equal("Phone", Text(contact.PdfValue));

            // A list box without V exports the empty text; a combo box its chosen text.
            var interests = GrapeCity.Documents.Pdf.AcroForms.Field.Create(doc, Field("Ch", "Interests"), null);
            // Without the 1 << 17 flag, a Ch field is a list box. 131072 is 1 << 17, so the
            // Country field below is a combo box.
            Assert.IsType<ListBoxField>(interests);
            Assert.Equal("", Text(interests.GetDefaultPdfValue()));
            var country = GrapeCity.Documents.Pdf.AcroForms.Field.Create(doc, Field("Ch", "Country", S("Canada"), 131072), null);
            Assert.IsType<ComboBoxField>(country);
            Assert.Equal("Canada", Text(country.PdfValue));

            // A password text field says so (the export leaves it out unless asked).
            var pin = GrapeCity.Documents.Pdf.AcroForms.Field.Create(doc, Field("Tx", "Pin", S("1234"), 1 << 13), null);
            Assert.True(((TextField)pin).Password);
        }

        [Fact]
        public void PageAnnotationsAreTheWidgetsOfTheFields()
        {
            var doc = new EldeRaDocument();
            // A text field that is its own widget (8 0 obj), and a radio group (10 0 obj) whose
            // kid 9 0 obj is its widget.
            var text = new PdfDictObject();
            text.ObjID = new PdfObjID(8, 0);
            // The helper's entries are copied into an indirect object, so that object carries
            // ObjID 8, the number the page's Annots entry refers to.
            foreach (var kv in Field("Tx", "Phone", S("555-0199")).Dict)
                text.Set(kv.Key, kv.Value);
            var kid = new PdfDictObject();
            kid.ObjID = new PdfObjID(9, 0);
            kid.Set(N("Subtype"), N("Widget"));
            var radio = new PdfDictObject();
            radio.ObjID = new PdfObjID(10, 0);
            radio.Set(N("FT"), N("Btn"));
            radio.Set(N("Ff"), new PdfNumber(49152));
            radio.Set(N("T"), S("ContactBy"));
            radio.Set(N("Kids"), new PdfArray(kid));
            // The fields, and with them their widgets, are created before the page is loaded.
            var phone = GrapeCity.Documents.Pdf.AcroForms.Field.Create(doc, text, null);
            var contact = GrapeCity.Documents.Pdf.AcroForms.Field.Create(doc, radio, null);

            var pageDict = new PdfDict();
            pageDict.Set(N("Type"), N("Page"));
            pageDict.Set(N("Annots"), new PdfArray(new PdfRef(doc, new PdfObjID(8, 0)), new PdfRef(doc, new PdfObjID(9, 0))));
            var page = Page.CreateLoaded(doc, pageDict);
            // Both references resolve to the widgets the fields already hold, not to new
            // annotations. The radio kid's widget also gets this page as its Page.
            Assert.Equal(2, page.Annotations.Count);
            Assert.Same(phone.Widgets[0], page.Annotations[0]);
            Assert.Same(contact.Widgets[0], page.Annotations[1]);
            Assert.Same(page, contact.Widgets[0].Page);
        }

        [Fact]
        public void KidsInheritTheValueAndTypeOfTheirParent()
        {
            var doc = new EldeRaDocument();
            var parent = new PdfDict();
            parent.Set(N("FT"), N("Tx"));
            parent.Set(N("T"), S("Address"));
            parent.Set(N("V"), S("Main St"));
            var kid = new PdfDict();
            kid.Set(N("T"), S("Street"));
            parent.Set(N("Kids"), new PdfArray(kid));
            var field = GrapeCity.Documents.Pdf.AcroForms.Field.Create(doc, parent, null);
            var street = Assert.Single(field.Children);
            Assert.IsType<TextField>(street);
            // The kid has no FT or V of its own. It becomes a TextField from the parent's Tx and
            // reports the parent's Main St as its value.
            Assert.Equal("Main St", Text(street.PdfValue));
            Assert.Equal("Address.Street", street.FullName);
        }
    }
}
