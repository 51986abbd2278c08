using System;
using System.Runtime.InteropServices;
using Foundation.Interop.Memory;
using Xunit;

public class MemoryReferenceTests
{
    [Fact]
    public void PinnedArrayExposesItsDataUntilDisposed()
    {
        var data = new byte[] { 1, 2, 3 };
        var reference = MemoryReference.Create(data);

        Assert.Equal(3, Marshal.ReadByte(reference.Address, 2));
        reference.Dispose();
        Assert.True(reference.IsInvalid);
    }

    [Fact]
    public void NonPrimitiveElementsAreRefused()
    {
        Assert.Throws<NotSupportedException>(() => MemoryReference.Create(new DateTime[1]));
    }
}
