/*
 * Runs one NFAPI call and turns every failure into NetFilterSdkException. The Action overload
 * wraps any thrown exception. The Func overload also treats any status other than
 * NF_STATUS_SUCCESS, such as NF_STATUS_NOT_INITIALIZED, as a failure and passes that status along.
 */
using System;
using Foundation.NetFilterSdk.Interop;

namespace Foundation.Firewall.NetFilter
{
    internal static class NfInterop
    {
        public static void NFCall(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                throw new NetFilterSdkException("Error occured while calling NFAPI method.", e);
            }
        }

        public static void NFCall(Func<NF_STATUS> func)
        {
            NF_STATUS result;

            try
            {
                result = func();
            }
            catch (Exception e)
            {
                throw new NetFilterSdkException("Error occured while calling NFAPI method.", e);
            }

            // Only the exact success value passes, so every negative status in NF_STATUS throws
            // here.
            if (result != NF_STATUS.NF_STATUS_SUCCESS)
                throw new NetFilterSdkException("Error occured while calling NFAPI method.", result);
        }
    }
}
