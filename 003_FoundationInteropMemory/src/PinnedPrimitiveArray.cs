using System;
using System.Runtime.InteropServices;

namespace Foundation.Interop.Memory
{
    /// <summary>
    /// A managed wrapper for a memory buffer that has been pinned by the GC.
    /// </summary>

    public sealed class PinnedPrimitiveArray<T> : MemoryReference 

        where T : struct
    {
        private GCHandle _gcHandle;

        internal PinnedPrimitiveArray(T[] data) : base(IntPtr.Zero, true)
        {
            // Pinning keeps the collector from moving the array, so the address taken next stays
            // valid until the handle is freed.
            _gcHandle = GCHandle.Alloc(data, GCHandleType.Pinned);
            SetHandle(_gcHandle.AddrOfPinnedObject());
        }

        protected override bool ReleaseHandle()
        {
            // Unpinning lets the collector move or reclaim the array again.
            _gcHandle.Free();
            handle = IntPtr.Zero;
            return true;
        }
    }
}
