/*
 * Turns metadata tokens into runtime type and field handles, resolved against the module that
 * declares this class. The static constructor runs once before first use. It finds this class's
 * assembly, takes the first module, and caches that module's handle in ModuleHandleValue, which
 * both Resolve methods read.
 */
using System;
using System.CodeDom.Compiler;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace MetadataSupport
{
    internal class MetadataTokenResolver
    {
        internal static ModuleHandle ModuleHandleValue;

        private static object instance;

        internal static RuntimeTypeHandle ResolveTypeHandle(int token)
        {
            // The token must be valid in that first module, or the runtime throws.
            return MetadataTokenResolver.ModuleHandleValue.GetRuntimeTypeHandleFromMetadataToken(token);
        }

        internal static RuntimeFieldHandle ResolveFieldHandle(int token)
        {
            return MetadataTokenResolver.ModuleHandleValue.GetRuntimeFieldHandleFromMetadataToken(token);
        }

        static MetadataTokenResolver()
        {
            // Index 0 is the assembly's manifest module, which every loaded assembly has.
            ModuleHandleValue = MetadataTokenResolver.GetModuleHandle(((object[])MetadataTokenResolver.GetModules(MetadataTokenResolver.GetTypeFromHandle(typeof(MetadataTokenResolver).TypeHandle).Assembly))[0]);
        }

        internal static bool HasNoInstance()
        {
            return MetadataTokenResolver.instance == null;
        }

        internal static MetadataTokenResolver GetInstance()
        {
            return (MetadataTokenResolver)MetadataTokenResolver.instance;
        }

        internal static Type GetTypeFromHandle(RuntimeTypeHandle handle)
        {
            return Type.GetTypeFromHandle(handle);
        }

        internal static object GetModules(object assembly)
        {
            return ((Assembly)assembly).GetModules();
        }

        internal static ModuleHandle GetModuleHandle(object module)
        {
            return ((Module)module).ModuleHandle;
        }
    }
}
