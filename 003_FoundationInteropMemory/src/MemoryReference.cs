using System;
using System.Runtime.InteropServices;

namespace Foundation.Interop.Memory
{
    /// <summary>
    /// A managed wrapper for a memory buffer.
    /// </summary>
    public abstract class MemoryReference : SafeHandle
    {
        protected MemoryReference(IntPtr invalidHandleValue, bool ownsHandle) : base(invalidHandleValue, ownsHandle)
        {
                
        }

        public override bool IsInvalid
        {
            // A handle counts as invalid once it is closed or while its address is zero, which is
            // the state before a buffer is attached and after release.
            get { return IsClosed || Address == IntPtr.Zero; }
        }

        public IntPtr Address
        {
            get { return handle; }
        }

        public static PinnedPrimitiveArray<T> Create<T>(T[] array) where T : struct
        {
            // Non-primitive element types are rejected with NotSupportedException before any
            // pinning happens.
            if (!typeof(T).IsPrimitive)
            {
                throw new NotSupportedException("Only primitive types are supported by this method.");
            }

            return new PinnedPrimitiveArray<T>(array);
        }
    }
}
