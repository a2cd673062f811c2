using System.Reflection;
using GrapeCity.Documents.Excel;
using Xunit;

namespace GrapeCity.Documents.Tests.Excel.Printing
{
    // The licence notices the PDF pages carry (job 008 runs without a key): their product
    // placeholders are filled from the library's own assembly attributes, the placeholders this
    // build has no value for stay as written, and a message without placeholders is unchanged.
    public class MessageTextTests
    {
        [Fact]
        public void FillsProductPlaceholdersAndKeepsTheRest()
        {
            Assembly library = typeof(avj).Assembly;
            string product = library.GetCustomAttribute<AssemblyProductAttribute>().Product;
            string company = library.GetCustomAttribute<AssemblyCompanyAttribute>().Company;

            Assert.Equal("Unlicensed copy of " + product + " (" + company + "). Contact {Mail}.",
                avj.a("Unlicensed copy of {ProductFullName} ({Company}). Contact {Mail}."));
            Assert.Equal("no placeholders", avj.a("no placeholders"));
            Assert.Null(avj.a(null));
        }
    }
}
