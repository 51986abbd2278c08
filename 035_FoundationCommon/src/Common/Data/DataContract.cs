using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;

namespace Foundation.Common.Data
{
    /// <summary>
    /// Makes objects for data contracts declared as interfaces: each property of the interface (and
    /// of the interfaces it extends) is a plain stored value, default until set.
    /// </summary>
    public static class DataContract
    {
        private static readonly ModuleBuilder Module = AssemblyBuilder
            .DefineDynamicAssembly(new AssemblyName("Foundation.Common.DataContracts"), AssemblyBuilderAccess.Run)
            .DefineDynamicModule("Foundation.Common.DataContracts");

        private static readonly ConcurrentDictionary<Type, Lazy<Type>> Types = new ConcurrentDictionary<Type, Lazy<Type>>();

        /// <exception cref="ArgumentException">T is not a public interface, or it declares a method that is no property accessor.</exception>
        public static T Create<T>()
            where T : class
        {
            var type = Types.GetOrAdd(typeof(T), contract => new Lazy<Type>(() => Build(contract))).Value;
            return (T) Activator.CreateInstance(type);
        }

        private static Type Build(Type contract)
        {
            if (!contract.IsInterface || !contract.IsPublic)
            {
                throw new ArgumentException($"{contract} is not a public interface.", nameof(contract));
            }

            lock (Module)
            {
                var interfaces = new[] { contract }.Concat(contract.GetInterfaces()).ToArray();
                var builder = Module.DefineType("DataContract." + contract.FullName + "." + Guid.NewGuid().ToString("N"),
                    TypeAttributes.Public | TypeAttributes.Sealed | TypeAttributes.Class, typeof(object), interfaces);

                foreach (var declaring in interfaces)
                {
                    foreach (var method in declaring.GetMethods().Where(x => !x.IsSpecialName))
                    {
                        throw new ArgumentException($"{declaring}.{method.Name} is no property accessor.", nameof(contract));
                    }

                    foreach (var property in declaring.GetProperties())
                    {
                        DefineProperty(builder, property);
                    }
                }

                return builder.CreateTypeInfo();
            }
        }

        private static void DefineProperty(TypeBuilder builder, PropertyInfo property)
        {
            const MethodAttributes attributes = MethodAttributes.Public | MethodAttributes.Virtual | MethodAttributes.Final |
                                                MethodAttributes.HideBySig | MethodAttributes.NewSlot | MethodAttributes.SpecialName;

            var field = builder.DefineField("_" + property.DeclaringType.Name + "_" + property.Name, property.PropertyType, FieldAttributes.Private);
            var getter = property.GetGetMethod();
            if (getter != null)
            {
                var method = builder.DefineMethod(property.DeclaringType.FullName + "." + getter.Name, attributes, property.PropertyType, Type.EmptyTypes);
                var il = method.GetILGenerator();
                il.Emit(OpCodes.Ldarg_0);
                il.Emit(OpCodes.Ldfld, field);
                il.Emit(OpCodes.Ret);
                builder.DefineMethodOverride(method, getter);
            }

            var setter = property.GetSetMethod();
            if (setter != null)
            {
                var method = builder.DefineMethod(property.DeclaringType.FullName + "." + setter.Name, attributes, typeof(void), new[] { property.PropertyType });
                var il = method.GetILGenerator();
                il.Emit(OpCodes.Ldarg_0);
                il.Emit(OpCodes.Ldarg_1);
                il.Emit(OpCodes.Stfld, field);
                il.Emit(OpCodes.Ret);
                builder.DefineMethodOverride(method, setter);
            }
        }
    }
}
