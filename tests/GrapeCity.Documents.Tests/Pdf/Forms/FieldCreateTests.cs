/*
 * Checks that Field.Create picks the field class from FT and the Ff flags and reads each field's
 * value. It also checks that kids are sorted into widgets or child fields, and that full names are
 * joined with dots. Widget makes a widget dictionary whose normal appearance has one on state plus
 * Off, which the button cases use as their on states.
 */
using System.Text;
using GrapeCity.Documents.Pdf;
using GrapeCity.Documents.Pdf.AcroForms;
using GrapeCity.Documents.Pdf.Spec;
using Xunit;

namespace GrapeCity.Documents.Tests.Pdf.Forms
{
    public class FieldCreateTests
    {
        static PdfString S(string s) => new PdfString(Encoding.ASCII.GetBytes(s));
        static PdfName N(string s) => PdfName.GetOrCreate(s);

        static PdfDict Widget(string onState)
        {
            var w = new PdfDict();
            w.Set(N("Subtype"), N("Widget"));
            var normal = new PdfDict();
            normal.Set(N(onState), new PdfDict());
            normal.Set(N("Off"), new PdfDict());
            var ap = new PdfDict();
            ap.Set(N("N"), normal);
            w.Set(N("AP"), ap);
            return w;
        }

        [Fact]
        public void FieldsAreMadeByTheirTypeAndFlags()
        {
            var doc = new EldeRaDocument();

            var text = new PdfDict();
            text.Set(N("FT"), N("Tx"));
            text.Set(N("T"), S("name"));
            text.Set(N("V"), S("Jane"));
            // FT Tx with no flags gives a TextField, whose Value is the V string.
            var tf = Assert.IsType<TextField>(Field.Create(doc, text, null));
            Assert.Equal("Jane", tf.Value);

            // A check box whose field dictionary is its widget too.
            var check = Widget("Yes");
            check.Set(N("FT"), N("Btn"));
            check.Set(N("T"), S("agree"));
            check.Set(N("V"), N("Yes"));
            var cb = Assert.IsType<CheckBoxField>(Field.Create(doc, check, null));
            Assert.True(cb.Checked);
            // The dictionary serves as both the field and its widget, so it yields exactly one
            // widget.
            Assert.Single(cb.Widgets);

            // A radio group: its kids without T are its widgets, one per button.
            var radio = new PdfDict();
            radio.Set(N("FT"), N("Btn"));
            // Setting 1 << 15 in Ff makes a Btn field a radio group rather than a check box.
            radio.Set(N("Ff"), new PdfNumber(1 << 15));
            radio.Set(N("T"), S("size"));
            radio.Set(N("V"), N("L"));
            radio.Set(N("Kids"), new PdfArray(Widget("S"), Widget("L")));
            var rb = Assert.IsType<RadioButtonField>(Field.Create(doc, radio, null));
            Assert.Equal(2, rb.Widgets.Count);
            // V is the name L, which is the on state of the second widget.
            Assert.Equal("L", rb.Value);

            // A combo box, and a parent whose kid with T is a child field that inherits FT.
            var combo = new PdfDict();
            combo.Set(N("FT"), N("Ch"));
            // Setting 1 << 17 in Ff makes a Ch field a combo box. Without that flag, the same
            // field becomes a list box.
            combo.Set(N("Ff"), new PdfNumber(1 << 17));
            combo.Set(N("T"), S("color"));
            combo.Set(N("Opt"), new PdfArray(S("Red"), S("Green")));
            combo.Set(N("V"), S("Green"));
            var co = Assert.IsType<ComboBoxField>(Field.Create(doc, combo, null));
            // Green is the second Opt entry, so SelectedIndex is 1.
            Assert.Equal(1, co.SelectedIndex);

            var parent = new PdfDict();
            parent.Set(N("FT"), N("Tx"));
            parent.Set(N("T"), S("address"));
            var kid = new PdfDict();
            kid.Set(N("T"), S("city"));
            parent.Set(N("Kids"), new PdfArray(kid));
            var group = Field.Create(doc, parent, null);
            // The kid has no FT of its own but becomes a TextField from its parent's Tx. Its full
            // name joins both T values with a dot.
            var child = Assert.IsType<TextField>(Assert.Single(group.Children));
            Assert.Equal("address.city", child.FullName);
        }
    }
}
