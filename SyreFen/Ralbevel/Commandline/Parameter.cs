namespace Ralbevel.Commandline
{
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// One argument of a command line: an optional option prefix ('/' or '-'), the key and, after
    /// the first unquoted assignment character, the value (null when there is none).
    /// </summary>
    public class Parameter
    {
        internal Parameter(List<CommandLineCharacter> characters, int index)
        {
            this.Index = index;

            var start = characters[0].IsOptionPrefix ? 1 : 0;
            var assignment = characters.FindIndex(c => c.IsAssignment);
            var end = assignment < 0 ? characters.Count : assignment;

            this.Key = new string(characters.Skip(start).Take(end - start).Select(c => c.Value).ToArray());
            if (assignment >= 0)
                this.Value = new string(characters.Skip(assignment + 1).Select(c => c.Value).ToArray());
        }

        public int Index { get; }

        public string Key { get; }

        public string Value { get; }
    }
}
