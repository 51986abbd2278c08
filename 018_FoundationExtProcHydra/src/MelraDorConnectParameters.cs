/*
 * Carries everything needed to reach a launched helper process: the ready event's name and wait
 * handle, the Process object, the executable path and an optional native process handle. The
 * constructor checks every argument except the handle. The struct is readonly, so its values
 * cannot change after construction.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Foundation.Annotations;

namespace Foundation.ExtProc.Hydra
{
    public readonly struct MelraDorConnectParameters
    {
        public MelraDorConnectParameters(string readyEventName, EventWaitHandle readyEventWaitHandle, Process process, string executable)
            : this(readyEventName, readyEventWaitHandle, process, executable, IntPtr.Zero)
        {
        }

        public MelraDorConnectParameters(string readyEventName, EventWaitHandle readyEventWaitHandle, Process process, string executable, IntPtr processHandle)
        {
            this.ReadyEventName = Check.NotEmpty(readyEventName, nameof(readyEventName));
            this.ReadyEventWaitHandle = Check.NotNull(readyEventWaitHandle, nameof(readyEventWaitHandle));
            this.Process = Check.NotNull(process, nameof(process));
            this.Executable = Check.NotEmpty(executable, nameof(executable));
            this.ProcessHandle = processHandle;
        }

        public string ReadyEventName
        {
            get;
        }

        public EventWaitHandle ReadyEventWaitHandle
        {
            get;
        }

        public Process Process
        {
            get;
        }

        public string Executable
        {
            get;
        }

        public IntPtr ProcessHandle
        {
            get;
        }
    }
}
