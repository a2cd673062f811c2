using GrapeCity.Documents.Pdf.Layers;
using GrapeCity.Documents.Pdf.Spec;
using Xunit;

namespace GrapeCity.Documents.Tests.p009b
{
    public class OptionalContentTests
    {
        [Fact]
        public void UsageStatesAndMembershipGroups()
        {
            var layer = new OptionalContentGroup { Name = "Notes" };
            Assert.False(layer.HasUsage);
            Assert.Null(layer.Usage.Print.PrintState);
            layer.Usage.View.ViewState = LayerContentState.OFF;
            Assert.True(layer.HasUsage && layer.Usage.HasView);
            Assert.Equal(LayerContentState.OFF, layer.Usage.View.ViewState);
            layer.Usage.View = null;
            Assert.False(layer.Usage.HasView);
            // The zoom range defaults to everything from 0 up.
            Assert.Equal(float.PositiveInfinity, layer.Usage.Zoom.Max);

            var other = new OptionalContentGroup { Name = "Art" };
            var ocmd = new OptionalContentMembership();
            ((IPdfDict)ocmd.PdfObject).Set(PdfName.GetOrCreate("OCGs"), new PdfArray(layer, other));
            ((IPdfDict)ocmd.PdfObject).Set(PdfName.GetOrCreate("P"), PdfName.GetOrCreate("AllOff"));
            Assert.Equal(OptionalContentMembershipVisibilityPolicy.AllOff, ocmd.VisibilityPolicy);
            Assert.Equal(2, ocmd.Groups.Count);
            ocmd.RemoveGroup(layer);
            Assert.Same(other, Assert.Single(ocmd.Groups));
            Assert.True(UsageApplication.CategoriesMatch(new[] { "View", "Zoom" }, new[] { "Zoom", "View" }));
        }
    }
}
