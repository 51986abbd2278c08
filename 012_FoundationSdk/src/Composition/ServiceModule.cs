using Foundation.Annotations;
using Foundation.Composition;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;

namespace Foundation.Sdk.Composition
{
    /// <summary>
    /// `<see cref="ServiceModule"/>` class that provides base implementation of `<see cref="ICompositionModule"/>` interface.
    /// </summary>
    public abstract class ServiceModule : ICompositionModule
    {
        /// <summary>
        /// Creates instance of `<see cref="ICompositionModule"/>` interface that uses `<paramref name="action"/>` argument as registration logic. 
        /// </summary>
        /// <param name="action">
        /// Delegate that represents registration logic.
        /// </param>
        /// <returns>
        /// Instance of `<see cref="ICompositionModule"/>` interface that uses `<paramref name="action"/>` argument as registration logic.
        /// </returns>
        public static ICompositionModule Create([NotNull] Action<ICompositionRegistrar> action)
        {
            return new ActionModule(Check.NotNull(action, nameof(action)));
        }

        internal sealed class ActionModule : ICompositionModule
        {
            public ActionModule(Action<ICompositionRegistrar> action)
            {
                Action = action;
            }

            private Action<ICompositionRegistrar> Action { get; }

            #region ICompositionModule Members

            public void Register(ICompositionRegistrar registrar)
            {
                Action.Invoke(registrar);
            }

            #endregion
        }


        #region ICompositionModule Members

        /// <inheritdoc cref="ICompositionModule.Register"/>
        public void Register([NotNull] ICompositionRegistrar registrar)
        {
            Check.NotNull(registrar, nameof(registrar));

            // Reflection-only loading does not resolve dependencies by itself; this handler
            // supplies them while plugin types are inspected.
            AppDomain.CurrentDomain.ReflectionOnlyAssemblyResolve += OnReflectionOnlyAssemblyResolve;

            try
            {
                // Plugin files are searched only in the directory of the assembly that declares
                // the concrete subclass, and only at the top level.
                foreach (var type in EnumeratePluginAssembliesSearchPattern().
                                     SelectMany(searchPattern => Directory.EnumerateFiles(Path.GetDirectoryName(new Uri(GetType().Assembly.CodeBase).LocalPath), searchPattern, SearchOption.TopDirectoryOnly)).
                                     SelectMany(assemblyPath => Assembly.ReflectionOnlyLoadFrom(assemblyPath).GetExportedTypes().Where(type => type.GetInterface("ICompositionModule") != null)))
                {
                    // The assembly is loaded again for execution by its name, so the type can be
                    // instantiated; a public parameterless constructor is required.
                    var compositionModule = (ICompositionModule)Activator.CreateInstance(Assembly.Load(type.Assembly.GetName()).GetType(type.FullName));
                    compositionModule.Register(registrar);
                }
            }
            finally
            {
                // The handler is removed even if loading or registration throws.
                AppDomain.CurrentDomain.ReflectionOnlyAssemblyResolve -= OnReflectionOnlyAssemblyResolve;
            }

            // Runs after every plugin module has registered.
            OnRegister(registrar);
        }

        #endregion


        /// <summary>
        /// Invokes when inherited class should configure registrations for specific bundle.
        /// </summary>
        /// <param name="registrar">
        /// `<see cref="ICompositionRegistrar"/>` instance that can be used to configure registrations.
        /// </param>
        protected abstract void OnRegister(ICompositionRegistrar registrar);

        /// <summary>
        /// File-name patterns, such as "*.Plugin.dll", that pick the assemblies to scan.
        /// </summary>
        protected abstract IEnumerable<string> EnumeratePluginAssembliesSearchPattern();

        private Assembly OnReflectionOnlyAssemblyResolve(object sender, ResolveEventArgs args)
        {
            return Assembly.ReflectionOnlyLoad(args.Name);
        }
    }
}
