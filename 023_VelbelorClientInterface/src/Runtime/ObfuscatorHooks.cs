// Stand-ins for two runtime helpers the obfuscator injected and the sources lack: the start-up
// hook it calls from constructors (does nothing here) and its argument null guard.
using System;

namespace KAMMKGDFPEKDGJOAIPMAODLCCDHFLNIJGEOJ
{
    internal static class INCOHFKBFJJCCCJDAHALGLACNPNFBIDJCIDJ
    {
        internal static void OLMIBGGKIOJCAKHFGFFLGLBKKJNAPNJEEHIA()
        {
        }
    }
}

namespace PNGGACGHMLCJJDCEILGAOMAIKCLOLCBLHDFF
{
    internal static class JAHMFCBCGAMDLCNANBNMKCPFBGBNFHNKEJLI
    {
        /// <summary>
        /// Returns <paramref name="value"/>; throws when it is null.
        /// </summary>
        internal static T LHPGIMFIOKCHCNMICGNGMBJGLFNAGINEJFIG<T>(T value, string name)
        {
            if (value == null)
                throw new ArgumentNullException(name);

            return value;
        }
    }
}
