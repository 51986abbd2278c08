/*
 * Declares a static Initialize method with an empty body, so calling it does nothing.
 */
using System.Runtime.CompilerServices;

namespace RuntimeSupport
{
    internal class ModuleInitializer
    {
        internal static void Initialize()
        {
        }
    }
}
