using System;

namespace Foundation.UnifiedApi.Rpc
{
    /// <summary>
    /// Describes a finished call of the backend API.
    /// </summary>
    public interface IApiOperationMetadata
    {
        /// <summary>
        /// The operation's name, e.g. "signin".
        /// </summary>
        string Operation { get; }

        /// <summary>
        /// The address the call was sent to.
        /// </summary>
        Uri RequestUri { get; }
    }
}
