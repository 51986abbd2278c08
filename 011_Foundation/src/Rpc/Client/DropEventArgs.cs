/*
 * Event arguments carrying one read-only IsIdle flag, fixed at construction.
 */
using System;

namespace Foundation.Rpc.Client
{
    public class DropEventArgs : EventArgs
    {
        public DropEventArgs(bool isIdle)
        {
            IsIdle = isIdle;
        }

        public bool IsIdle { get; }
    }
}
