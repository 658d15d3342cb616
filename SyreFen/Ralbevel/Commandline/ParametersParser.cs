namespace Ralbevel.Commandline
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Looks up the switches of a command line (/key, -key, key=value, quoted values) by key.
    /// </summary>
    public class ParametersParser
    {
        readonly List<Parameter> parameters;
        readonly StringComparison comparison;

        /// <param name="commandLine">The command line; null takes this process's own.</param>
        /// <param name="caseSensitive">Whether keys must match in case.</param>
        /// <param name="assignmentChar">The character between key and value.</param>
        public ParametersParser(string commandLine, bool caseSensitive, char assignmentChar = '=')
        {
            this.parameters = new CommandLineTokenizer(commandLine ?? Environment.CommandLine, assignmentChar).GetParameters().ToList();
            this.comparison = caseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
        }

        public bool HasKey(string key)
        {
            return this.GetFirstParameterOrDefault(key) != null;
        }

        /// <summary>
        /// True when the first parameter with this key has a non-empty value.
        /// </summary>
        public bool HasKeyAndValue(string key)
        {
            return !string.IsNullOrEmpty(this.GetFirstParameterOrDefault(key)?.Value);
        }

        public Parameter GetFirstParameterOrDefault(string key)
        {
            return this.parameters.FirstOrDefault(p => string.Equals(p.Key, key, this.comparison));
        }
    }
}
