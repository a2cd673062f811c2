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
            Assert.True(WildcardHelper.HasWildcard("a*c"));
            Assert.False(WildcardHelper.HasWildcard("a~*c"));
            Assert.True(TextMatcher.IsMatch("ABBC", "a*c", false, true, false, null));
            Assert.False(TextMatcher.IsMatch("ABBCD", "a*c", false, true, false, null));
            Assert.True(TextMatcher.IsMatch("a.c", "a?c", false, true, false, null));
            Assert.False(TextMatcher.IsMatch("ac", "a?c", false, true, false, null));
            Assert.True(TextMatcher.IsMatch("a*c", "a~*c", false, true, false, null));
            Assert.False(TextMatcher.IsMatch("abc", "a~*c", false, true, false, null));
        }
    }
}
