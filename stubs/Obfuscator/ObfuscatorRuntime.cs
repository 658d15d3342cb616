// Stand-in for the obfuscator's runtime: the three static classes the obfuscator injected into the
// library (a start-up hook, a hidden string by number, a hidden type handle by token). It lets the
// code run and decodes nothing: the hook does nothing, every string look-up gives back null, and
// every type look-up gives no hidden type (a default RuntimeTypeHandle).

namespace GIKFNJHBAJEAMHFHOLFIENCBONEGMKKDOHGO
{
    public static class DCJGEECJNPHHHAMBFLFCJNJPDHPNEJNNKOCA
    {
        public static void DNNBADIPCFCMJHEENIJOBODPNEGAOBNDFPNH()
        {
        }
    }
}

namespace MDKNOLMJIHAOOGKIBPAGIKFJHEMIPPOMFLDL
{
    public static class OBFMIKMJHHLBMPKGNFOFNCICLKNEKPMBHPBE
    {
        public static object DNAHBJHLODABAAGAOBNAGFHGEJPDNLFCAIFG(int id)
        {
            return null;
        }
    }
}

namespace CFJHKEAEFBAMNECACBCDONAKCBAEICAFJPEJ
{
    public static class BCHCEJPMLONOGNCJOEEGHKPABFGJEHLOOBAD
    {
        public static System.RuntimeTypeHandle NJGMBMEHECJGMAMKNIDKAABPPONFLNPBANJK(int token)
        {
            return default(System.RuntimeTypeHandle);
        }
    }
}
