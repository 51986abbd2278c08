namespace Foundation.Common.Data
{
    public interface IValueProvider<T>
    {
        T Value { get; }
    }
}
