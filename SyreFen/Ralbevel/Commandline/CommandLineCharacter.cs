/*
 * Classifies each character of a command line for a parser. Instances form a doubly linked list
 * through Previous and Next, which the caller must set. Quote state is worked out lazily by
 * walking back through Previous and is then cached. A doubled quote stands for one literal quote,
 * and only spaces and assignment characters outside quotes count as syntax.
 */
namespace Ralbevel.Commandline
{
    using System;
    using System.Linq;

    internal partial class CommandLineCharacter
    {
        private readonly char assignmentChar;

        private readonly char[] optionPrefixes;

        /// <summary>
        /// Cached on first read, so Previous and Next must be linked before IsText, IsSeparator,
        /// IsArgumentEnd or IsAssignment is first read; otherwise earlier quotes are missed for
        /// good.
        /// </summary>
        private readonly Lazy<bool> inQuotes;

        private CommandLineCharacter previous;

        private CommandLineCharacter next;

        private char value;

        public CommandLineCharacter(
            char value,
            char assignmentChar = '=',
            char[] optionPrefixes = null
        )
        {
            EnsureRuntime();
            EnsureRuntime(this);

            // Null selects the default prefixes '/' and '-'; a passed array is used as given.
            this.optionPrefixes =
                optionPrefixes == null ?
                new char[]
                {
                    '/',
                    '-'
                } :
                optionPrefixes;

            this.assignmentChar = assignmentChar;

            this.Value = value;

            this.inQuotes = new Lazy<bool>(
                this.ComputeInQuotes
            );
        }

        public CommandLineCharacter Previous
        {
            get
            {
                return this.previous;
            }
            set
            {
                this.previous = value;
            }
        }

        public CommandLineCharacter Next
        {
            get
            {
                return this.next;
            }
            set
            {
                this.next = value;
            }
        }

        public char Value
        {
            get
            {
                return this.value;
            }
            private set
            {
                this.value = value;
            }
        }

        private bool InQuotes
        {
            get
            {
                return this.inQuotes.Value;
            }
        }

        /// <summary>
        /// For "a""b", the first quote is inside quotes and 'a' inherits that. The third and fourth
        /// characters form an escape pair, so both keep the state. 'b' inherits it, and the last
        /// quote toggles it off.
        /// </summary>
        private bool ComputeInQuotes()
        {
            // The first character of a line is inside quotes only when it is itself a quote that
            // opens them.
            if (this.Previous == null)
            {
                return this.Value == '"';
            }

            if (this.Value != '"')
            {
                return this.Previous.InQuotes;
            }

            if (this.IsEscapingQuote)
            {
                return this.Previous.InQuotes;
            }

            if (this.IsEscapedQuote)
            {
                return this.Previous.InQuotes;
            }

            // A plain quote flips the state, so an opening quote counts as inside and a closing
            // quote as outside.
            return !this.Previous.InQuotes;
        }

        private bool IsUnescapedQuote
        {
            get
            {
                return
                    this.Value != '"' ?
                    false :
                    (this.Previous == null ?
                    true : !this.Previous.IsEscapingQuote);
            }
        }

        private bool IsEscapingQuote
        {
            get
            {
                if (this.Previous == null)
                {
                    return false;
                }

                if (this.Next == null)
                {
                    return false;
                }

                if (this.Value != '"')
                {
                    return false;
                }

                if (this.Next.Value != '"')
                {
                    return false;
                }

                // The check alternates along a run of quotes. After a letter, four quotes give
                // escaping, escaped, escaping, escaped, so each pair means one literal quote. A
                // quote at the start of the line or at the end never escapes.
                return !this.Previous.IsEscapingQuote;
            }
        }

        private bool IsEscapedQuote
        {
            get
            {
                return
                    this.Previous == null ||
                    this.Value != '"' ?
                    false :
                    this.Previous.IsEscapingQuote;
            }
        }

        /// <summary>
        /// In "a""b" the escaping quote and both bare quotes are dropped, while the escaped quote
        /// stays as text, giving a"b.
        /// </summary>
        public bool IsText
        {
            get
            {
                return
                    !this.IsEscapingQuote &&
                    !this.IsSeparator &&
                    !this.IsUnescapedQuote;
            }
        }

        public bool IsSeparator
        {
            get
            {
                return
                    this.Value == ' ' && !this.InQuotes;
            }
        }

        /// <summary>
        /// Only the first unquoted space in a run ends an argument, so "a  b" ends one argument,
        /// not two.
        /// </summary>
        public bool IsArgumentEnd
        {
            get
            {
                return
                    this.IsSeparator &&
                    (this.Previous == null ||
                    !this.Previous.IsSeparator);
            }
        }

        public bool IsOptionPrefix
        {
            get
            {
                // Ignores quotes and position, so a '-' inside a value also matches.
                return this.optionPrefixes.Any(this.MatchesValue);
            }
        }

        public bool IsAssignment
        {
            get
            {
                return
                    this.Value == this.assignmentChar &&
                    !this.InQuotes;
            }
        }

        public override string ToString()
        {
            return this.Value.ToString();
        }

        private bool MatchesValue(
            char c
        )
        {
            return c == this.Value;
        }

        internal static void EnsureRuntime()
        {
            Obfuscator.StartupHook.Run();
        }

        /// <summary>
        /// The obfuscator's per-object hook; it has nothing to do.
        /// </summary>
        internal static void EnsureRuntime(
            object c
        )
        {
        }
    }
}
