/*
 * Task derived from ApiFileRequest with a Bindable path; StorageLocation names the geoip6 file.
 */
using JaldaLin.Common.Data;
using JaldaLin.OnionFruit.Windows.Components;
using GarraBex_Tasks;

namespace RallaZa
{
    internal class TorInternetProtocolSixUpdateTask : ApiFileRequest, IOnionFruitTask
    {
        private readonly Bindable<string> _pathBinding;

        public static string StorageLocation => "geoip6";
    }
}
