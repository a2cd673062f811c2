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

        // A character or a date given as a property's value goes out as its text, not as null.
        [Fact]
        public void CharAndDatePropertiesGoOutAsTheirText()
        {
            JsonStringBuilder writer = new JsonStringBuilder();
            writer.WriteStartObject();
            writer.WriteProperty("c", (object)'x');
            writer.WriteProperty("d", (object)new System.DateTime(2024, 3, 5));
            writer.WriteProperty("n", (object)null);
            writer.WriteEndObject();
            Assert.Equal("{\"c\":\"x\",\"d\":\"03/05/2024 00:00:00\",\"n\":null}", writer.ToString());
        }
    }
}
