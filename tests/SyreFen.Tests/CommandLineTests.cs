/*
 * Checks ParametersParser on whole command lines, as the asserts expect it: the quoted program
 * path becomes a key, a leading '/' or '-' is dropped, quotes around a value are removed, and the
 * boolean argument sets whether key case counts.
 */
using Ralbevel.Commandline;
using Xunit;

namespace SyreFen.Tests
{
    public class CommandLineTests
    {
        [Fact]
        public void ParametersParser_ReadsTracingSwitchesAfterAQuotedProgramPath()
        {
            // With false, case is expected to be ignored, so "-TRACING=E" is found as "tracing";
            // the quoted path holds a space and must stay one token.
            var parser = new ParametersParser("\"C:\\Program Files\\App.exe\" /trace=\"C:\\My Logs\\app.log\" -TRACING=E", false, '=');

            Assert.True(parser.HasKey("C:\\Program Files\\App.exe"));
            Assert.True(parser.HasKeyAndValue("trace"));
            Assert.Equal("C:\\My Logs\\app.log", parser.GetFirstParameterOrDefault("trace").Value);
            Assert.Equal("E", parser.GetFirstParameterOrDefault("tracing").Value);
        }

        [Fact]
        public void ParametersParser_KeysWithAndWithoutValues()
        {
            // With true, key case counts, so the lookups of "name" and "Name" at the end give
            // different answers.
            var parser = new ParametersParser("app.exe  key=value /trace /empty= \"a=b\" /Name=x", true, '=');

            Assert.Equal("value", parser.GetFirstParameterOrDefault("key").Value);

            // A key with no value, or an empty one, is there but has no value.
            Assert.True(parser.HasKey("trace"));
            Assert.False(parser.HasKeyAndValue("trace"));
            Assert.Null(parser.GetFirstParameterOrDefault("trace").Value);
            Assert.True(parser.HasKey("empty"));
            Assert.False(parser.HasKeyAndValue("empty"));

            // A quoted '=' is text, not an assignment.
            Assert.True(parser.HasKey("a=b"));

            // Missing keys, and keys in another case when case counts.
            Assert.False(parser.HasKey("tracing"));
            Assert.False(parser.HasKeyAndValue("tracing"));
            // A missing key gives null itself, not a parameter whose Value is null as "trace"
            // gives.
            Assert.Null(parser.GetFirstParameterOrDefault("tracing"));
            Assert.False(parser.HasKey("name"));
            Assert.True(parser.HasKey("Name"));
        }
    }
}
