using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace Foundation.Vpn.Ipsec.Ras.Internal
{
    /// <summary>
    /// Helpers for interop. 
    /// </summary>
    internal static class InteropHelpers
    {

        /// <summary>
        /// Retrieves an arrya of structures of a specific class type from unmanaged memory.
        /// </summary>
        /// <typeparam name="T">Class object type.</typeparam>
        /// <param name="ptr">Pointer to locale in memory.</param>
        /// <param name="size">Size of structure.</param>
        /// <param name="count">Count of individual structures to load.</param>
        /// <returns>The managed instances.</returns>
        public static T[] CreateArrayOfUnmanagedStructures<T>(this IntPtr ptr, int size, int count)
        {
            // A count of zero returns an empty array and reads no memory.
            T[] result = new T[count];

            for (int i = 0; i < count; ++i)
            {
                // Element i starts i * size bytes past ptr; with size 40, element 3 is read at ptr
                // + 120. Widening to Int64 keeps the whole address on 64-bit.
                IntPtr p = new IntPtr(ptr.ToInt64() + i * size);
                result[i] = (T)Marshal.PtrToStructure(p, typeof(T));
            }

            return result;
        }

    }
}
