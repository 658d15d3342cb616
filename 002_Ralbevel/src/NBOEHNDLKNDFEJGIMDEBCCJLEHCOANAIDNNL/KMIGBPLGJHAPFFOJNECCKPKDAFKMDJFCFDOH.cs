using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Windows;

namespace NBOEHNDLKNDFEJGIMDEBCCJLEHCOANAIDNNL
{
    internal partial class KMIGBPLGJHAPFFOJNECCKPKDAFKMDJFCFDOH : Window
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public KMIGBPLGJHAPFFOJNECCKPKDAFKMDJFCFDOH(string text)
        {
            // Runs first, before any other call in the constructor.
            EnsureRuntime();
            InitializeWindow(this);
            // Regex.Match throws ArgumentNullException when text is null, so a null argument fails
            // construction here.
            Match match = (Match)MatchPattern(text, GetString(10166));
            // Group 1 is read only after the whole match succeeds; otherwise the constructor
            // parses nothing.
            if (IsSuccess(match))
            {
                ParseNumber(GetValue(GetGroup(GetGroups(match), 1)));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void EnsureRuntime()
        {
            Obfuscator.StartupHook.Run();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void InitializeWindow(object window)
        {
            ((KMIGBPLGJHAPFFOJNECCKPKDAFKMDJFCFDOH)window).InitializeComponent();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetString(int id)
        {
            return Obfuscator.HiddenStrings.Get(id);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object MatchPattern(object input, object pattern)
        {
            return Regex.Match((string)input, (string)pattern);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsSuccess(object group)
        {
            return ((Group)group).Success;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetGroups(object match)
        {
            return ((Match)match).Groups;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetGroup(object groups, int index)
        {
            // An index with no matching group in the pattern returns an unsuccessful group whose
            // Value is empty, not an exception.
            return ((GroupCollection)groups)[index];
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetValue(object capture)
        {
            return ((Capture)capture).Value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int ParseNumber(object value)
        {
            // int.Parse throws FormatException when the captured text is empty or not an integer,
            // and OverflowException when it lies outside the Int32 range.
            return int.Parse((string)value);
        }
    }
}
