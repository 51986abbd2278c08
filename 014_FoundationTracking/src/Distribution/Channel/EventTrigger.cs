/*
 * Enumerates the two event trigger kinds used within the distribution channel namespace.
 */
namespace Foundation.Tracking.Distribution.Channel
{
    public enum EventTrigger
    {
        Flush,
        SendArchived
    }
}
