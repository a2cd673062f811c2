/*
 * Checks field behaviour for fields built in code rather than loaded from a file. It covers
 * inherited values and dotted names, lookup by full name, the password flag, and array values. It
 * also covers how setting a radio value moves the widgets' appearance states, and that cloning a
 * list box for a merge copies its items.
 */
using System.Collections.Generic;
using System.Linq;
using GrapeCity.Documents.Pdf;
using GrapeCity.Documents.Pdf.AcroForms;
using GrapeCity.Documents.Pdf.Annotations;
using GrapeCity.Documents.Pdf.Spec;
using Xunit;

namespace GrapeCity.Documents.Tests.Pdf.Forms
{
    public class FormFieldTests
    {
        [Fact]
        public void ValuesAreInheritedAndNamesJoinedWithDots()
        {
            var parentDict = new PdfDict();
            parentDict.SetString(PdfName.Std.T, "address");
            parentDict.Set(PdfName.Std.V, new PdfString(System.Text.Encoding.ASCII.GetBytes("Main St")));
            var parent = new TextField(parentDict);
            var childDict = new PdfDict();
            childDict.Set(PdfName.Std.T, new PdfString(System.Text.Encoding.ASCII.GetBytes("street")));
            var child = new TextField(childDict);
            // Adding the child to Children links it to parent. Both the inherited Value and the
            // dotted FullName below depend on that link.
            parent.Children.Add(child);
            // A kid without V takes its parent's value.
            Assert.Equal("Main St", child.Value);
            Assert.Equal("address.street", child.FullName);
            Assert.Same(child, parent.Children.FindByName("address.street"));
            // A text field without V or DV is exported as an empty string.
            var empty = new TextField(new PdfDict());
            Assert.Empty(((IPdfString)empty.GetDefaultPdfValue()).Bytes);
            empty.Password = true;
            Assert.True(empty.Password);
            // Setting Password writes 1 << 13 into Ff of the field's own dictionary.
            Assert.Equal(1 << 13, ((IPdfDict)empty.PdfObject).GetInt(PdfName.GetOrCreate("Ff"), 0));
            // Values read from form data: one string, or an array for several.
            Assert.True(empty.SetPdfValue(new List<string> { "a", "b" }, out var several));
            // Two strings come back as an array with two elements.
            Assert.Equal(2, ((IPdfArray)several).Count());
        }

        [Fact]
        public void RadioValueSelectsTheWidgetWithThatOnState()
        {
            var radio = new RadioButtonField();
            // Each widget gets one on state, Yes or No, plus Off in its normal appearance.
            foreach (var on in new[] { "Yes", "No" })
            {
                var w = new WidgetAnnotation();
                var normal = new PdfDict();
                normal.Set(PdfName.GetOrCreate(on), new PdfDict());
                normal.Set(PdfName.Std.Off, new PdfDict());
                var ap = new PdfDict();
                ap.Set(PdfName.Std.N, normal);
                ((IPdfDict)w.PdfObject).Set(PdfName.GetOrCreate("AP"), ap);
                radio.Widgets.Add(w);
            }
            // Setting the value turns on the widget whose on state is No and sets the other widget
            // to Off. The field's V becomes the name No.
            radio.Value = "No";
            Assert.Equal("Off", radio.Widgets[0].m_AppearanceState.Value);
            Assert.Equal("No", radio.Widgets[1].m_AppearanceState.Value);
            Assert.Equal("No", ((IPdfName)radio.PdfValue).AsString());
            // Adding the widget to Widgets also set its Field to the radio group.
            Assert.Same(radio, radio.Widgets[1].Field);
        }

        [Fact]
        public void ACopyOfAListBoxKeepsTheItemsOfBoth()
        {
            var doc = new EldeRaDocument();
            var list = new ListBoxField();
            list.Items.Add(new ChoiceFieldItem("Music"));
            list.Items.Add(new ChoiceFieldItem("Travel"));
            // The clone gets its own Items collection with the same texts, and the original list
            // keeps both of its items.
            var copy = (ListBoxField)list.CloneForMerge(new MergeDocumentsData { Options = new MergeDocumentOptions(), SourceDoc = doc, Doc = doc });
            Assert.Equal(new[] { "Music", "Travel" }, list.Items.Select(i => i.Text));
            Assert.Equal(new[] { "Music", "Travel" }, copy.Items.Select(i => i.Text));
            Assert.NotSame(list.Items, copy.Items);
        }
    }
}
