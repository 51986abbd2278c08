using System;

namespace Calmedor.Common.GUI.Interop
{
    /// <summary>The flags of SetThreadExecutionState.</summary>
    [Flags]
    public enum ExecutionState : uint
    {
        EsSystemRequired = 0x00000001,
        EsContinuous = 0x80000000
    }
}
