using System;
using ComLib;

namespace BraroTor.Client.Common.Services
{
    public class TrafficUpdatedEventArgs : EventArgs
    {
        public TrafficUpdatedEventArgs(TrafficInfo trafficInfo)
        {
            TrafficInfo = trafficInfo;
        }

        public TrafficInfo TrafficInfo { get; private set; }
    }
}
