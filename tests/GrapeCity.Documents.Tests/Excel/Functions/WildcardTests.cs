using GrapeCity.Documents.Excel;
using Xunit;

namespace GrapeCity.Documents.Tests.Excel.Functions
{
    // The criteria functions' wildcards (COUNTIF, MATCH, text filters): '*' a run, '?' one
    // character, '~' escapes; case is ignored and the whole text must match.
    public class WildcardTests
    {
        [Fact]
        public void WildcardsMatchTheWholeTextIgnoringCaseAndTildeEscapes()
        {
            Assert.True(WildcardHelper.j("a*c"));
            Assert.False(WildcardHelper.j("a~*c"));
            Assert.True(TextMatcher.b("ABBC", "a*c", false, true, false, null));
            Assert.False(TextMatcher.b("ABBCD", "a*c", false, true, false, null));
            Assert.True(TextMatcher.b("a.c", "a?c", false, true, false, null));
            Assert.False(TextMatcher.b("ac", "a?c", false, true, false, null));
            Assert.True(TextMatcher.b("a*c", "a~*c", false, true, false, null));
            Assert.False(TextMatcher.b("abc", "a~*c", false, true, false, null));
        }
    }
}
