/*
 * Checks a layer's usage states, a membership's groups and visibility policy, and category
 * matching. It also checks that resetting a view state brings back the layers' default states.
 */
using GrapeCity.Documents.Pdf.Layers;
using GrapeCity.Documents.Pdf.Spec;
using Xunit;

namespace GrapeCity.Documents.Tests.Pdf.Document
{
    public class OptionalContentTests
    {
        [Fact]
        public void UsageStatesAndMembershipGroups()
        {
            var layer = new OptionalContentGroup { Name = "Notes" };
            // A new group has no usage yet.
            Assert.False(layer.HasUsage);
            Assert.Null(layer.Usage.Print.PrintState);
            layer.Usage.View.ViewState = LayerContentState.OFF;
            // Setting one view state is enough to give the group usage with a View entry.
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
            // The P name AllOff is read back as the matching policy.
            Assert.Equal(OptionalContentMembershipVisibilityPolicy.AllOff, ocmd.VisibilityPolicy);
            Assert.Equal(2, ocmd.Groups.Count);
            ocmd.RemoveGroup(layer);
            Assert.Same(other, Assert.Single(ocmd.Groups));
            // The two category lists match although their order differs.
            Assert.True(UsageApplication.CategoriesMatch(new[] { "View", "Zoom" }, new[] { "Zoom", "View" }));
        }

        /// <summary>
        /// Reset drops the per-layer UI state and applies the default configuration again, so a
        /// layer that is ON by default is active afterwards.
        /// </summary>
        [Fact]
        public void ResetRestoresTheDefaultLayerStates()
        {
            var doc = new GrapeCity.Documents.Pdf.EldeRaDocument();
            // Doc is set, so the layer belongs to this document.
            var layer = new OptionalContentGroup { Name = "Notes", Doc = doc };
            ((IPdfDict)doc.OptionalContent.PdfObject).Set(PdfName.GetOrCreate("OCGs"), new PdfArray(layer));
            var view = new ViewState(doc);
            // With no configuration entries the layer starts active.
            Assert.True(view.IsLayerActive(layer));
            view.SetLayerUIState(layer, false);
            view.Reset();
            Assert.True(view.IsLayerActive(layer));
        }
    }
}

namespace GrapeCity.Documents.Tests.Pdf.Document
{
    /// <summary>
    /// Fills a configuration's ON, OFF, Order and usage lists, and checks that removing a layer
    /// takes it out of every list, nested order arrays included.
    /// </summary>
    public class OptionalContentConfigurationTests
    {
        [Fact]
        public void ConfigurationListsAndRemovingALayer()
        {
            var notes = new GrapeCity.Documents.Pdf.Layers.OptionalContentGroup { Name = "Notes" };
            var art = new GrapeCity.Documents.Pdf.Layers.OptionalContentGroup { Name = "Art" };
            var config = new GrapeCity.Documents.Pdf.Layers.OptionalContentConfiguration();
            // A new configuration starts with the ON base state and an empty ON list.
            Assert.Equal(GrapeCity.Documents.Pdf.Layers.LayersBaseState.ON, config.BaseState);
            Assert.False(config.HasON);
            config.ON.Add(notes);
            config.OFF.Add(art);
            config.Order.Add(notes);
            // The Order list can hold a nested array as well as groups.
            config.Order.Add(new PdfArray(art, notes));
            var ua = new GrapeCity.Documents.Pdf.Layers.UsageApplication { Event = "View", Category = new[] { "View" } };
            ua.Groups.Add(notes);
            config.UsageApplications.Add(ua);
            Assert.True(config.HasON && config.HasOFF && config.HasUsageApplications);
            Assert.Same(ua, config.UsageApplications.FindByCategory(new[] { "View" }));

            config.OnRemoveLayer(notes);
            Assert.Empty(config.ON);
            // notes is also gone from the usage application's groups.
            Assert.Empty(ua.Groups);
            // The layer leaves nested arrays of the order too.
            var nested = (IPdfArray)Assert.Single(config.Order);
            // notes leaves the top level of Order and the nested [art, notes], leaving a single
            // nested array with just art.
            Assert.Same(art, Assert.Single(nested.Array));
        }
    }
}
