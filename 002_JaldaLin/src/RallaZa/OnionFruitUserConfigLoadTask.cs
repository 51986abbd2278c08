/*
 * Task holding a Bindable path string and a private RequireAdmin flag.
 */
using JaldaLin.OnionFruit.Windows.Components;
using GarraBex_Tasks;
using Newtonsoft.Json;

namespace RallaZa
{
    internal class OnionFruitUserConfigLoadTask : IOnionFruitTask
    {
        private readonly Bindable<string> _pathBinding;

        private bool RequireAdmin { get; }
    }
}
