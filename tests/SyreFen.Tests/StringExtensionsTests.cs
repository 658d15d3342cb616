using Ralbevel.ApplicationUtils;
using Xunit;

namespace SyreFen.Tests
{
    public class StringExtensionsTests
    {
        private enum Colour { Red = 2, Green = 5 }

        [Fact]
        public void IsValidPath_TellsALogFilePathFromAPlainWord()
        {
            // SetTracing logs to "/trace=<value>" only when the value is a path.
            Assert.True(@"C:\Program Data\App\trace.log".IsValidPath());
            Assert.True(@"\\server\share\app.log".IsValidPath());
            Assert.False("yes".IsValidPath());
            Assert.False(((string)null).IsValidPath());
        }

        [Fact]
        public void ReplaceEnumNamesWithValues_ReplacesOnlyMarkedNames()
        {
            Assert.Equal("2 = 5 OR Red", "@Red@ = @Green@ OR Red".ReplaceEnumNamesWithValues(typeof(Colour)));
        }

        [Fact]
        public void IsValidUrl_AcceptsAChangeLogLinkAndRejectsBlanks()
        {
            Assert.True("https://www.example.com/changelog.html".IsValidUrl());
            Assert.False("".IsValidUrl());
        }
    }
}
