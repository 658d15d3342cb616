/*
 * Splits a trimmed command line into Parameter objects. GetCharacters walks the text with one
 * character of lookahead, wrapping each character in a CommandLineCharacter linked to its
 * neighbours. GetParameters collects the characters that report IsText and emits a Parameter
 * whenever a character reports IsArgumentEnd. Both are lazy iterators, so no scanning happens
 * until the parameters are enumerated.
 */
namespace Ralbevel.Commandline
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    internal class CommandLineTokenizer
    {
        readonly char assignmentChar;
        readonly string text;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public CommandLineTokenizer(string commandLine, char assignmentChar = '=')
        {
            this.text = commandLine.Trim();
            this.assignmentChar = assignmentChar;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private IEnumerable<CommandLineCharacter> GetCharacters()
        {
            var enumerator = this.text.GetEnumerator();
            // An empty or all-whitespace command line yields no characters and therefore no
            // parameters.
            if (!enumerator.MoveNext()) yield break;

            CommandLineCharacter previous = null;
            var value = enumerator.Current;

            while (enumerator.MoveNext())
            {
                // Next gets its own lookahead instance, whose Previous is unset; the character
                // yielded on the next pass is rebuilt from value.
                var next = new CommandLineCharacter(enumerator.Current, this.assignmentChar, null);
                var current = new CommandLineCharacter(value, this.assignmentChar, null);
                current.Previous = previous;
                current.Next = next;
                yield return current;

                previous = current;
                value = next.Value;
            }

            // The final character has Next null; for "a" the loop is skipped, so both links are
            // null.
            var last = new CommandLineCharacter(value, this.assignmentChar, null);
            last.Previous = previous;
            last.Next = null;
            yield return last;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public IEnumerable<Parameter> GetParameters()
        {
            var characters = new List<CommandLineCharacter>();
            var index = 0;
            foreach (var character in this.GetCharacters())
            {
                // Unquoted spaces and the quotes that open, close or escape are never stored, but
                // they are still tested as possible parameter boundaries.
                if (character.IsText)
                {
                    characters.Add(character);
                }

                if (!character.IsArgumentEnd) continue;
                // Consecutive boundaries never produce empty parameters.
                if (!characters.Any()) continue;

                yield return new Parameter(characters, index);
                // A fresh list is used rather than clearing, so the list passed to the Parameter
                // just yielded is not emptied afterwards.
                characters = new List<CommandLineCharacter>();
                index++;
            }
            // Flushes text that runs to the end without a boundary.
            if (characters.Any()) yield return new Parameter(characters, index);
        }
    }
}
