using Foundation.Annotations;
using Foundation.Common.Diagnostics;
using Foundation.Composition;

namespace Vpn.Common.Sdk.Diagnostics
{
    /// <summary>
    /// Registers the end of the exception previewer chain, which the client's previewers decorate.
    /// </summary>
    [PublicAPI]
    public sealed class DiagnosticsModule : ICompositionModule
    {
        public void Register([NotNull] ICompositionRegistrar registrar)
        {
            Check.NotNull(registrar, nameof(registrar));

            registrar.RegisterSingleton<IExceptionPreviewer, ExceptionPreviewer>();
        }

        /// <summary>
        /// Cancels nothing: the exception is reported unless a decorator cancelled it.
        /// </summary>
        private sealed class ExceptionPreviewer : IExceptionPreviewer
        {
            public void PreviewException(PreviewExceptionEventArgs args)
            {
                Check.NotNull(args, nameof(args));
            }
        }
    }
}
