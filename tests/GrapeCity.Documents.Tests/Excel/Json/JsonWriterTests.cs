using System.Text;
using GrapeCity.Documents.Excel;
using Xunit;

namespace GrapeCity.Documents.Tests.Excel.Json
{
    public class JsonWriterTests
    {
        // Raw bytes of JSON text, given as a property's value, go out as that text.
        [Fact]
        public void RawBytesGoOutAsTheirText()
        {
            JsonStringBuilder writer = new JsonStringBuilder();
            writer.WriteStartObject();
            writer.WritePropertyName("a");
            writer.WriteValue(Encoding.UTF8.GetBytes("[1,\"é\"]"));
            writer.WriteEndObject();
            Assert.Equal("{\"a\":[1,\"é\"]}", writer.ToString());
        }
    }
}
