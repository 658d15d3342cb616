// Stand-in for the obfuscator's runtime: the three static classes the obfuscator injected into the
// library (a start-up hook, a hidden string by number, a hidden type handle by token). It lets the
// code run and decodes nothing: the hook does nothing, every string look-up gives back null, and
// every type look-up gives no hidden type (a default RuntimeTypeHandle).

namespace Obfuscator
{
    public static class StartupHook
    {
        public static void Run()
        {
        }
    }

    public static class HiddenStrings
    {
        public static object Get(int id)
        {
            return null;
        }
    }

    public static class HiddenTypes
    {
        public static System.RuntimeTypeHandle GetTypeHandle(int token)
        {
            return default(System.RuntimeTypeHandle);
        }
    }
}
