using Foundation.Annotations;

namespace Foundation.Common.Diagnostics
{
    /// <summary>
    /// One link of a chain that looks at an exception before it is reported; a link may cancel the
    /// report. Declared nowhere else: it stands here, in the namespace its users import, beside
    /// DiagnosticsModule, which registers the chain.
    /// </summary>
    public interface IExceptionPreviewer
    {
        void PreviewException([NotNull] PreviewExceptionEventArgs args);
    }

    public sealed class PreviewExceptionEventArgs
    {
        public PreviewExceptionEventArgs([NotNull] ExceptionInfo info)
        {
            Info = Check.NotNull(info, nameof(info));
        }

        [NotNull]
        public ExceptionInfo Info { get; }

        /// <summary>
        /// True when the exception is not to be reported.
        /// </summary>
        public bool Cancel { get; set; }
    }
}
