using System;
using Microsoft.Win32;

namespace Foundation.Common.Power
{
    /// <summary>
    /// The system's suspend and resume, as Windows reports them through
    /// <see cref="SystemEvents.PowerModeChanged"/>, while attached.
    /// </summary>
    public static class PowerModeEvents
    {
        private static readonly object Lock = new object();
        private static int _attachCount;

        public static event EventHandler Suspend;

        public static event EventHandler Resume;

        /// <summary>
        /// Starts listening; each call needs a matching <see cref="Detach"/>.
        /// </summary>
        public static void Attach()
        {
            lock (Lock)
            {
                if (_attachCount++ == 0)
                {
                    SystemEvents.PowerModeChanged += HandlePowerModeChanged;
                }
            }
        }

        public static void Detach()
        {
            lock (Lock)
            {
                if (_attachCount > 0 && --_attachCount == 0)
                {
                    SystemEvents.PowerModeChanged -= HandlePowerModeChanged;
                }
            }
        }

        private static void HandlePowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            switch (e.Mode)
            {
                case PowerModes.Suspend:
                    Suspend.SafeInvoke(null, EventArgs.Empty);
                    break;
                case PowerModes.Resume:
                    Resume.SafeInvoke(null, EventArgs.Empty);
                    break;
            }
        }
    }
}
