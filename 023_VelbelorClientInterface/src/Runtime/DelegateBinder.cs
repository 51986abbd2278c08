/*
 * Fills a type's static delegate fields at run time by resolving members of this assembly's
 * manifest module from numeric tokens.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Velbelor.Client.Interface.Runtime;

internal class DelegateBinder
{
    internal delegate void ObjectHandler(object o);

    internal static Module ManifestModule;

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static void BindDelegates(int typemdt)
    {
        // The token is the argument plus a fixed offset, so an argument of 5 gives 33554437. The
        // resolved type is both the delegate type and the holder of the fields being set.
        Type type = ManifestModule.ResolveType(33554432 + typemdt);
        FieldInfo[] fields = type.GetFields();
        foreach (FieldInfo fieldInfo in fields)
        {
            // Each field's own metadata token plus 100663296 gives the token of the method bound
            // into that field.
            MethodInfo methodInfo = (MethodInfo)ManifestModule.ResolveMethod(fieldInfo.MetadataToken + 100663296);
            MulticastDelegate handler = (MulticastDelegate)Delegate.CreateDelegate(type, methodInfo);
            fieldInfo.SetValue(null, handler);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    static DelegateBinder()
    {
        ManifestModule = typeof(DelegateBinder).Assembly.ManifestModule;
    }
}
