using GrapeCity.Documents.Excel;
using Xunit;

namespace GrapeCity.Documents.Tests.Excel.Template
{
    // Dotted paths read from a variable data source.
    public class ObjectDataSourceTests
    {
        // A path that goes on past a plain value (here a text) leads nowhere and reads as null.
        [Fact]
        public void APathThroughAPlainValueReadsNull()
        {
            var record = new IDataRecord();
            record.Add("Name", "Ann");
            var source = new ObjectDataSource(record);
            Assert.Null(source.ResolveValue("Name.First.Initial", 0));
        }
    }
}
