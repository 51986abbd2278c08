/*
 * Update task that implements both the updater UI and task interfaces, tracks whether a reboot is
 * needed and binds an update location string.
 */
using JaldaLin.Common.Data;
using GarraBex_Tasks;
using RallaZa;
using GarraBex_Updater;
using Newtonsoft.Json;
using Serilog;
using Squirrel;

namespace JaldaLin.OnionFruit.Windows.Components.Tasks.Items
{
    public class OnionFruitUpdateTask : IUpdaterUI, IOnionFruitTask
    {
        private bool _needsReboot;
        private readonly Bindable<string> _updateLocationBinding;

        internal static string RecoveryFileName { get; }
    }
}
