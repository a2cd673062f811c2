/*
 * Builds MarkupElement children from a JSON array. In it, n_ names an element, c_ holds its child
 * elements or its text, and other keys are attributes. The test then reads the tree back through
 * the typed wrappers: AlternateContentChoice and its Controls, their AlternateContents and
 * Choices, the control, its controlPr Properties and the anchor's markers.
 */
using GrapeCity.Documents.Excel;
using Newtonsoft.Json.Linq;
using Xunit;

namespace GrapeCity.Documents.Tests.Excel.Json
{
    // A sheet's x14 form controls as the JSON sheet part keeps their markup, read level by level
    // the way AlternateContentReader walks it: the control's shape id and name, its controlPr
    // flags and the anchor's markers (text content read as numbers, flags written as JSON true).
    public class ControlMarkupTests
    {
        [Fact]
        public void ControlsMarkupIsReadLevelByLevel()
        {
            // The nesting runs Choice, controls, AlternateContent, Choice, control, controlPr,
            // anchor, then from and to. print is a JSON true, while the other flags are strings.
            const string json = "[{\"n_\":\"Choice\",\"Requires\":\"x14\",\"c_\":[{\"n_\":\"controls\",\"c_\":[{\"n_\":\"AlternateContent\",\"c_\":[{\"n_\":\"Choice\",\"c_\":["
                + "{\"n_\":\"control\",\"shapeId\":\"1025\",\"r:id\":\"rId3\",\"name\":\"Check Box 1\",\"c_\":[{\"n_\":\"controlPr\",\"locked\":\"0\",\"print\":true,\"c_\":["
                + "{\"n_\":\"anchor\",\"moveWithCells\":\"1\",\"c_\":[{\"n_\":\"from\",\"c_\":[{\"n_\":\"col\",\"c_\":\"2\"},{\"n_\":\"colOff\",\"c_\":\"9525\"},{\"n_\":\"row\",\"c_\":\"4\"}]},"
                + "{\"n_\":\"to\",\"c_\":[{\"n_\":\"col\",\"c_\":\"3\"}]}]}]}]}]}]}]}]}]";
            // The holder only carries the parsed array as its children.
            MarkupElement holder = new MarkupElement(null);
            MarkupElement.AddChildren(holder, JToken.Parse(json));
            // Elements wraps the children with the given factory, and Assert.Single also proves
            // exactly one came back.
            var choice = Assert.Single(holder.Elements(e => new AlternateContentChoice(e)));
            Assert.Equal("Choice", choice.Name);
            var controls = Assert.Single(choice.Controls);
            Assert.Equal("controls", controls.Name);
            var inner = Assert.Single(Assert.Single(controls.AlternateContents).Choices);
            var control = Assert.Single(inner.Controls);
            Assert.Equal("control", control.Name);
            Assert.Equal(1025, control.ShapeId.Value());
            Assert.Equal("Check Box 1", control.ControlName);
            Assert.Equal("rId3", control.RelationshipId);
            var properties = Assert.Single(control.Properties);
            Assert.Equal("controlPr", properties.Name);
            Assert.Equal("0", properties.Locked);
            // The JSON true reads back as "1", the same as the string flags.
            Assert.Equal("1", properties.Print);
            // The markup has no defaultSize, so it reads as null.
            Assert.Null(properties.DefaultSize);
            var anchor = Assert.Single(properties.Children).Element;
            Assert.Equal("anchor", anchor.Name);
            Assert.Equal("1", anchor.MoveWithCells);
            // Assert.Collection demands exactly two markers, from and then to, in that order.
            Assert.Collection(anchor.Markers,
                from =>
                {
                    Assert.Equal("from", from.Name);
                    Assert.Equal(new[] { "col", "colOff", "row" }, from.Children.ConvertAll(m => m.Name));
                    // Each marker child's text, such as "9525", reads as a number.
                    Assert.Equal(new int?[] { 2, 9525, 4 }, from.Children.ConvertAll(m => Assert.Single(m.Children).Number()));
                },
                to => Assert.Equal("to", to.Name));
        }
    }
}
