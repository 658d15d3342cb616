/*
 * Checks IsValidPath on a local and a UNC path against a plain word and null, and IsValidUrl on an
 * https link against an empty string.
 */
using Ralbevel.ApplicationUtils;
using Xunit;

namespace SyreFen.Tests
{
    public class StringExtensionsTests
    {
        [Fact]
        public void IsValidPath_TellsALogFilePathFromAPlainWord()
        {
            // SetTracing logs to "/trace=<value>" only when the value is a path.
            Assert.True(@"C:\Program Data\App\trace.log".IsValidPath());
            Assert.True(@"\\server\share\app.log".IsValidPath());
            Assert.False("yes".IsValidPath());
            // As an extension method it can be called on null, which must give false.
            Assert.False(((string)null).IsValidPath());
        }

        [Fact]
        public void IsValidUrl_AcceptsAChangeLogLinkAndRejectsBlanks()
        {
            Assert.True("https://www.example.com/changelog.html".IsValidUrl());
            Assert.False("".IsValidUrl());
        }
    }
}
