/*
 * Immutable event data for a network change: whether networks appeared, whether a turn-on rule
 * applied, and a reason detail string.
 */
using System;

namespace Foundation.Networking.Availability
{
    public class NetworkChangedEventArgs : EventArgs
    {
        public NetworkChangedEventArgs(bool isNetworksAppeared, bool safetyApplicable, string reasonDetail)
        {
            SafetyApplicable = safetyApplicable;
            ReasonDetail = reasonDetail;
            IsNetworksAppeared = isNetworksAppeared;
        }

        public bool IsNetworksAppeared { get; }

        public bool SafetyApplicable { get; }

        /// <summary>
        /// NetworkChangeManager fills this with "other", "safe-wifi" or "unsafe-wifi".
        /// </summary>
        public string ReasonDetail { get; }

        /// <summary>
        /// The two-value form lets callers write var (appeared, applicable) = args and ignore the
        /// reason.
        /// </summary>
        public void Deconstruct(out bool isNetworksAppeared, out bool safetyApplicable)
        {
            isNetworksAppeared = IsNetworksAppeared;
            safetyApplicable = SafetyApplicable;
        }

        public void Deconstruct(out bool isNetworksAppeared, out bool safetyApplicable, out string reasonDetail)
        {
            isNetworksAppeared = IsNetworksAppeared;
            safetyApplicable = SafetyApplicable;
            reasonDetail = ReasonDetail;
        }
    }
}
