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
            const string json = "[{\"n_\":\"Choice\",\"Requires\":\"x14\",\"c_\":[{\"n_\":\"controls\",\"c_\":[{\"n_\":\"AlternateContent\",\"c_\":[{\"n_\":\"Choice\",\"c_\":["
                + "{\"n_\":\"control\",\"shapeId\":\"1025\",\"r:id\":\"rId3\",\"name\":\"Check Box 1\",\"c_\":[{\"n_\":\"controlPr\",\"locked\":\"0\",\"print\":true,\"c_\":["
                + "{\"n_\":\"anchor\",\"moveWithCells\":\"1\",\"c_\":[{\"n_\":\"from\",\"c_\":[{\"n_\":\"col\",\"c_\":\"2\"},{\"n_\":\"colOff\",\"c_\":\"9525\"},{\"n_\":\"row\",\"c_\":\"4\"}]},"
                + "{\"n_\":\"to\",\"c_\":[{\"n_\":\"col\",\"c_\":\"3\"}]}]}]}]}]}]}]}]}]";
            MarkupElement holder = new MarkupElement(null);
            MarkupElement.AddChildren(holder, JToken.Parse(json));
            var choice = Assert.Single(holder.Elements(e => new AlternateContentChoice(e)));
            Assert.Equal("Choice", choice.c);
            var controls = Assert.Single(choice.d);
            Assert.Equal("controls", controls.h);
            var inner = Assert.Single(Assert.Single(controls.g).j);
            var control = Assert.Single(inner.g);
            Assert.Equal("control", control.i);
            Assert.Equal(1025, control.e.e());
            Assert.Equal("Check Box 1", control.f);
            Assert.Equal("rId3", control.g);
            var properties = Assert.Single(control.h);
            Assert.Equal("controlPr", properties.l);
            Assert.Equal("0", properties.f);
            Assert.Equal("1", properties.h);
            Assert.Null(properties.g);
            var anchor = Assert.Single(properties.k).a;
            Assert.Equal("anchor", anchor.h);
            Assert.Equal("1", anchor.e);
            Assert.Collection(anchor.g,
                from =>
                {
                    Assert.Equal("from", from.i);
                    Assert.Equal(new[] { "col", "colOff", "row" }, from.h.ConvertAll(m => m.l));
                    Assert.Equal(new int?[] { 2, 9525, 4 }, from.h.ConvertAll(m => Assert.Single(m.k).e()));
                },
                to => Assert.Equal("to", to.i));
        }
    }
}
