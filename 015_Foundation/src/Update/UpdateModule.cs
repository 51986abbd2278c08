#region Using Directives

using System;
using Foundation.Annotations;
using Foundation.Composition;
using Foundation.ServiceDiscovery.Update;
using Foundation.Update.Configuration;
using Foundation.Update.History;
using Foundation.Update.Validation;

#endregion

namespace Foundation.Update
{
    /// <summary>
    /// <para>Module for registering types associated with the patch/update framework. Register this module with the <see cref="ICompositionContainer"/>.
    /// All types are registered as <see cref="InstanceLifetime.Singleton"/>.</para>
    /// </summary>
    [UsedImplicitly]
    // ReSharper disable once ClassNeverInstantiated.Global
    public class UpdateModule : ICompositionModule
    {
        /// <summary>
        /// Default update guard used to always return true for <see cref="IUpdateGuard.Check"/> if no guard has been registered
        /// </summary>
        /// <inheritdoc cref="IUpdateGuard"/>
        private sealed class DefaultUpdateGuard : IUpdateGuard
        {
            /// <inheritdoc cref="IUpdateGuard.Check"/>
            public bool Check(UpdateInfo updateInfo)
            {
                // Approves every update, so with this guard no update is ever blocked.
                return true;
            }
        }

        /// <summary>
        /// <para>Registers all <see cref="Type"/>s in this namespace that are associated with the update framework</para>
        /// </summary>
        /// <inheritdoc cref="ICompositionModule.Register"/>
        public void Register(ICompositionRegistrar registrar)
        {
            Check.NotNull(registrar, nameof(registrar));

            // Every service is a singleton. A single UpdateFileDownloader instance, and its
            // download lock, is shared by all consumers.
            registrar.RegisterSingleton<IUpdateConfigProvider, UpdateConfigProvider>();
            registrar.RegisterSingleton<IUpdateRequestFactory, UpdateRequestFactory>();
            registrar.RegisterSingleton<IUpdatePathProvider, UpdatePathProvider>();
            registrar.RegisterSingleton<IUpdateConfigurationFactory, UpdateConfigurationFactory>();

            registrar.RegisterSingleton<IUpdateFileDownloader, UpdateFileDownloader>();
            registrar.RegisterSingleton<IUpdateHistorian, UpdateHistorian>();
            registrar.RegisterSingleton<ICertificateHashProvider, CertificateHashProvider>();
            registrar.RegisterSingleton<IUpdateValidator, UpdateValidator>();
            // DefaultUpdateGuard is registered here unconditionally, so this module always
            // provides an IUpdateGuard.
            registrar.RegisterSingleton<IUpdateGuard, DefaultUpdateGuard>();
            registrar.RegisterSingleton<IUpdateFileExecutor, UpdateFileExecutor>();

            registrar.RegisterSingleton<IUpdater, Updater>();
            registrar.RegisterSingleton<IUpdateService, UpdateService>();
        }
    }
}
