/*
 * Answers whether the machine has internet access by asking the Windows Network List Manager COM
 * object, trying up to three times.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using Foundation.Networking.Internet;
using NETWORKLIST;
using NLog;

namespace Foundation.Networking.Internet
{
    internal sealed class NetworkAwarenessServiceInternetConnectionCheckingStrategy : IInternetConnectionCheckingStrategy
    {
        private const int RetryCount = 3;
        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();
        private readonly INetworkListManager _networkListManager;

        public NetworkAwarenessServiceInternetConnectionCheckingStrategy()
        {
            // One COM instance is created per strategy and reused for every check.
            _networkListManager = new NetworkListManagerClass();
        }

        public bool IsConnectedToInternet
        {
            get
            {
                // COMException and InvalidCastException are logged and retried. After three failed
                // tries the answer is false; other exceptions propagate.
                for (var count = 0; count < RetryCount; count++)
                {
                    try
                    {
                        return _networkListManager.IsConnectedToInternet;
                    }
                    catch (COMException e)
                    {
                        Logger.Error(e);
                    }
                    catch (InvalidCastException e)
                    {
                        Logger.Error(e, CultureInfo.InvariantCulture, "{0}: COM registration failure.", nameof(IsConnectedToInternet));
                    }
                }

                return false;
            }
        }
    }
}
