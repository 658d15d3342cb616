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
            InitializeComponent();
            // Regex.Match throws ArgumentNullException when text is null, so a null argument fails
            // construction here.
            Match match = Regex.Match(text, GetString(10166));
            // Group 1 is read only after the whole match succeeds; otherwise the constructor
            // parses nothing.
            if (match.Success)
            {
                int.Parse(match.Groups[1].Value);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void EnsureRuntime()
        {
            Obfuscator.StartupHook.Run();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string GetString(int id)
        {
            return (string)Obfuscator.HiddenStrings.Get(id);
        }
    }
}
