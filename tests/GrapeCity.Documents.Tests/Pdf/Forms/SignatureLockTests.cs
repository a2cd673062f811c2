/*
 * Checks that a signature field's lock dictionary keeps its action and field names, both through
 * its properties and in its PDF dictionary, and that ForEach filters a field tree by them. The
 * same lock object is then switched from Include to Exclude and walked again over the same tree,
 * so the action is read anew on each walk.
 */
using System.Collections.Generic;
using GrapeCity.Documents.Pdf.AcroForms;
using GrapeCity.Documents.Pdf.Spec;
using Xunit;

namespace GrapeCity.Documents.Tests.Pdf.Forms
{
    public class SignatureLockTests
    {
        [Fact]
        public void LockDictionaryNamesTheFieldsItLocks()
        {
            var sig = new SignatureField();
            Assert.Null(sig.LockedFields);
            // Names are full dotted names, matched against each terminal field's FullName, which
            // joins its parent's name and its own: "address" and "street" give "address.street".
            sig.LockedFields = new SignatureLockedFields(SignatureLockedFieldsAction.Include, "address.street", "name");
            var lf = sig.LockedFields;
            Assert.NotNull(lf);
            Assert.Equal(SignatureLockedFieldsAction.Include, lf.Action);
            Assert.Equal(new[] { "address.street", "name" }, lf.FieldNames);
            var d = (IPdfDict)lf.PdfObject;
            Assert.Equal("Include", d.Get<PdfName>(PdfName.Std.Action).AsString());

            // Walk a tree of fields: only the named terminal fields are passed.
            var parentDict = new PdfDict();
            parentDict.SetString(PdfName.Std.T, "address");
            var parent = new TextField(parentDict);
            var streetDict = new PdfDict();
            streetDict.SetString(PdfName.Std.T, "street");
            var street = new TextField(streetDict);
            parent.Children.Add(street);
            var cityDict = new PdfDict();
            cityDict.SetString(PdfName.Std.T, "city");
            parent.Children.Add(new TextField(cityDict));
            var fields = new FieldCollection(new SignatureLockedFields());
            fields.Add(parent);
            var locked = new List<string>();
            lf.ForEach(fields, f => locked.Add(f.FullName));
            Assert.Equal(new[] { "address.street" }, locked);

            // With Exclude, the terminal fields that are not named pass, so city is reported and
            // street is not.
            lf.Action = SignatureLockedFieldsAction.Exclude;
            locked.Clear();
            lf.ForEach(fields, f => locked.Add(f.FullName));
            Assert.Contains("address.city", locked);
            Assert.DoesNotContain("address.street", locked);
        }
    }
}
