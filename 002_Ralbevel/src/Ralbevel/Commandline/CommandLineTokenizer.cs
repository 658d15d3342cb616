namespace Ralbevel.Commandline
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    internal class CommandLineTokenizer
    {
        readonly char separator;
        readonly string text;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public CommandLineTokenizer(string c, char e = '=')
        {
            this.text = c.Trim();
            this.separator = e;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private IEnumerable<CommandLineCharacter> GetCharacters()
        {
            // Enumerates characters one step ahead so each yielded item can be linked to its
            // successor; empty text yields nothing.
            var E = this.text.GetEnumerator();
            if (!E.MoveNext()) yield break;

            CommandLineCharacter previous = null;
            var value = E.Current;

            while (E.MoveNext())
            {
                // Each character is wrapped twice, once as the lookahead and once as the yielded
                // item, so the item linked as next is a different object from the one yielded
                // after it.
                var next = new CommandLineCharacter(E.Current, this.separator, null);
                var current = new CommandLineCharacter(value, this.separator, null);
                current.Previous = previous;
                current.Next = next;
                yield return current;

                previous = current;
                value = next.Value;
            }

            // The final character gets a null next link, which is how the end of the text reaches
            // it.
            var last = new CommandLineCharacter(value, this.separator, null);
            last.Previous = previous;
            last.Next = null;
            yield return last;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public IEnumerable<Parameter> GetParameters()
        {
            var l = new List<CommandLineCharacter>();
            var i = 0;
            foreach (var p in this.GetCharacters())
            {
                // Unquoted spaces and the quotes that open, close or escape are never stored, but
                // they are still tested as possible parameter boundaries.
                if (p.IsText)
                {
                    l.Add(p);
                }

                if (!p.IsArgumentEnd) continue;
                // Skips empty groups, so consecutive boundaries do not consume a parameter index.
                if (!l.Any()) continue;

                yield return new Parameter(l, i);
                l = new List<CommandLineCharacter>();
                i++;
            }
            // Emits trailing characters that no boundary closed.
            if (l.Any()) yield return new Parameter(l, i);
        }
    }
}
