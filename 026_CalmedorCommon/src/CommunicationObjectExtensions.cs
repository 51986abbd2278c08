/*
 * Opens and closes WCF communication objects without letting Open or Close failures escape: a
 * failed close falls back to Abort, and a failed open tears the object down and reports false.
 */
using System;
using System.ServiceModel;

namespace Calmedor.Common
{
    public static class CommunicationObjectExtensions
    {
        public static void SafeClose(this ICommunicationObject obj)
        {
            if (obj == null)
                throw new ArgumentNullException("obj");
            try
            {
                obj.Close();
            }
            catch (Exception)
            {
                // Abort runs only after Close has thrown, and is not wrapped, so an exception from
                // Abort still reaches the caller.
                obj.Abort();
            }
        }

        public static bool TryOpen(this ICommunicationObject obj)
        {
            if (obj == null)
                throw new ArgumentNullException("obj");
            try
            {
                obj.Open();
                return true;
            }
            catch (Exception)
            {
                // A failed open is followed by a close (or abort) so the object is not left
                // half-open before false is returned.
                SafeClose(obj);
                return false;
            }
        }
    }
}
