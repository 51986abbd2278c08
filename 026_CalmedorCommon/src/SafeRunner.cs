/*
 * Runs delegates and swallows every exception; the value-returning form gives back a
 * caller-supplied fallback.
 */
using System;

namespace Calmedor.Common
{
    public abstract class SafeRunner
    {
        public static void Catch(Action block)
        {
            try
            {
                block();
            }
            catch
            {
            }
        }

        public static T Catch<T>(Func<T> block, T  defaultValue = default(T))
        {
            try
            {
                return block();
            }
            catch
            {
                // Any exception from block yields this fallback, which is default(T) when none is
                // passed.
                return defaultValue;
            }
        }
    }
}
