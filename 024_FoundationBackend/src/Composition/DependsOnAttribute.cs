using System;

namespace Foundation.Composition
{
    /// <summary>
    /// Names a service or module that an exported part needs before it is initialized. Parts
    /// registered through ICompositionRegistrar get what they need through their constructors, so
    /// the registrar reads no such attribute.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    internal sealed class DependsOnAttribute : Attribute
    {
        public DependsOnAttribute(string serviceName)
        {
            ServiceName = serviceName;
        }

        public DependsOnAttribute(Type module)
        {
            Module = module;
        }

        public string ServiceName { get; }

        public Type Module { get; }
    }

    /// <summary>
    /// The names of the services that parts depend on.
    /// </summary>
    internal static class ServiceNames
    {
        public const string Product = "Product";
        public const string Computer = "Computer";
        public const string ValueProvider = "ValueProvider";
    }

    /// <summary>
    /// The setup of a module's own services, named as a dependency of the parts that need it.
    /// </summary>
    internal static class ModuleSetup
    {
    }
}
