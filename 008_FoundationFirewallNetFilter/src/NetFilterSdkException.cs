/*
 * Defines the exception type for NetFilter SDK failures. Its internal constructor translates a
 * native NF_STATUS into the public NetFilterSdkStatus it exposes. The other constructors leave
 * Status at the enum's default value.
 */
using System;
using System.Runtime.Serialization;
using Foundation.NetFilterSdk.Interop;

namespace Foundation.Firewall.NetFilter
{
    [Serializable]
    public class NetFilterSdkException : Exception
    {
        public NetFilterSdkException() { }
        public NetFilterSdkException(String message) : base(message) { }
        public NetFilterSdkException(String message, Exception inner) : base(message, inner) { }
        protected NetFilterSdkException(
            SerializationInfo info,
            StreamingContext context)
            : base(info, context) { }

        /// <summary>
        /// The status is mapped while the object is being constructed. An unrecognised NF_STATUS
        /// therefore throws ArgumentOutOfRangeException from here, and no NetFilterSdkException is
        /// created.
        /// </summary>
        internal NetFilterSdkException(String message, NF_STATUS status)
            : base(message) => Status = MapStatus(status);

        public NetFilterSdkStatus Status { get; }

        /// <summary>
        /// Maps each of the five known native codes one-to-one onto a public value. Any other value
        /// reaches the default branch.
        /// </summary>
        private static NetFilterSdkStatus MapStatus(NF_STATUS status)
        {
            switch (status)
            {
                case NF_STATUS.NF_STATUS_SUCCESS: return NetFilterSdkStatus.Success;
                case NF_STATUS.NF_STATUS_FAIL: return NetFilterSdkStatus.Fail;
                case NF_STATUS.NF_STATUS_INVALID_ENDPOINT_ID: return NetFilterSdkStatus.InvalidEndpointID;
                case NF_STATUS.NF_STATUS_NOT_INITIALIZED: return NetFilterSdkStatus.NotInitialized;
                case NF_STATUS.NF_STATUS_IO_ERROR: return NetFilterSdkStatus.IOError;
                default:
                    throw new ArgumentOutOfRangeException(nameof(status), status, "Unknown NetFilter SDK status!");
            }
        }
    }
}
