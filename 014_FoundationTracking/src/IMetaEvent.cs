namespace Foundation.Tracking
{
    /// <summary>
    /// Marks an interface as a typed event: its properties are the event's properties and its
    /// name comes from EventMetadataAttribute or from the interface name.
    /// </summary>
    public interface IMetaEvent<T>
    {
    }
}
