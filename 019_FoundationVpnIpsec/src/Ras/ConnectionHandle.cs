/*
 * Base wrapper for a RAS connection handle that compares by raw handle value: two wrappers around
 * the same value are equal and hash alike, and ==, != and both Equals overloads all end in
 * Equals(ConnectionHandle).
 */
using System;
using Microsoft.Win32.SafeHandles;

namespace Foundation.Vpn.Ipsec.Ras;

internal abstract class ConnectionHandle : SafeHandleZeroOrMinusOneIsInvalid, IEquatable<ConnectionHandle>
{
    /// <summary>
    /// Passing false means the wrapper does not own the handle, so disposing it never ends the RAS
    /// connection; that takes an explicit hang-up.
    /// </summary>
    protected ConnectionHandle()
        : base(false)
    {
    }

    public static bool operator ==(ConnectionHandle objA, ConnectionHandle objB)
    {
        return Equals(objA, objB);
    }

    public static bool operator !=(ConnectionHandle objA, ConnectionHandle objB)
    {
        return !(objA == objB);
    }

    public override bool Equals(object obj)
    {
        var other = obj as ConnectionHandle;
        return (other is object) && Equals(other);
    }

    public override int GetHashCode()
    {
        return handle.GetHashCode();
    }

    public bool Equals(ConnectionHandle other)
    {
        if (other is null) {
            return false;
        }

        if (ReferenceEquals(other, this))
        {
            return true;
        }

        return handle == other.handle;
    }

    protected override bool ReleaseHandle()
    {
        return true;
    }
}
