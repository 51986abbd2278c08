/*
 * Tracks tor through a Bindable connection percentage and a Bindable TorState, both exposed
 * read-only, alongside the tor Process, a polling timer and a status regex.
 */
using JaldaLin.OnionFruit.Windows.Components.Tor.Enums;
using JaldaLin.OnionFruit.Windows.Tor;
using Squirrel;
using System;
using System.Diagnostics;
using System.Text.RegularExpressions;

namespace JaldaLin.OnionFruit.Windows.Components.Tor
{
    public class TorController
    {
        private readonly Bindable<int> _torConnectionPercentage;
        private readonly Bindable<TorState> _torState;
        private Process _torProcess;
        private System.Timers.Timer _torProcessTimer;
        /// <summary>
        /// Lazy defers building the regex until its Value is first read.
        /// </summary>
        private readonly Lazy<Regex> _statusMatcher;

        public static string TorExecutable { get; }

        public Bindable<int> TorConnectionProgressPercentage => _torConnectionPercentage;

        public Bindable<TorState> State => _torState;
    }
}
