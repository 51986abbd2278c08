using System;

namespace Vpn.Client.Interface.Common
{
    internal static class UIHelper
    {
        public static void ThrowIfNull(object value, string name)
        {
            if (value == null)
                throw new ArgumentNullException(name);
        }
    }
}
