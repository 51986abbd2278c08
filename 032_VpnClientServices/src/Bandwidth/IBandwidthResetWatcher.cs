/*
 * Declares a BandwidthReset event; SdkDailyBandwidthService queries its 24-hour status again
 * whenever it fires.
 */
using System;
using Foundation.Annotations;
using JetBrains.Annotations;

namespace Vpn.Client.Services.Bandwidth
{
    internal interface IBandwidthResetWatcher
    {
        [NotNull]
        event EventHandler BandwidthReset;
    }
}
