namespace Foundation.Common
{
    /// <summary>
    /// An event that carries one value.
    /// </summary>
    public delegate void ValueEventHandler<T>(object sender, ValueEventArgs<T> e);
}
