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

        // A row whose inner list is empty (a customer with no orders) reads null for a field of
        // that list, and the rows beside it still read theirs.
        [Fact]
        public void AnEmptyInnerListReadsNull()
        {
            var order = new IDataRecord();
            order.Add("Amount", 5);
            var ann = new IDataRecord();
            ann.Add("Orders", new List<object>());
            var bob = new IDataRecord();
            bob.Add("Orders", new List<object> { order });
            var source = new ObjectDataSource(new List<object> { ann, bob });
            Assert.Null(source.ResolveValue("Orders.Amount", 0));
            Assert.Equal(5, source.ResolveValue("Orders.Amount", 1));
        }
    }
}
