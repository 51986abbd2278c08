using System;

namespace BraroTor.Helpers
{
    public static class GeneralHelpers
    {
        /// <summary>
        /// Set by the view that offers the login; the login APIs call it on the UI thread with the result.
        /// </summary>
        public static Action<bool> LoginCallback { get; set; }

        public static void CallLoginCallback(bool success)
        {
            var callback = LoginCallback;
            if (callback != null) callback(success);
        }
    }
}
