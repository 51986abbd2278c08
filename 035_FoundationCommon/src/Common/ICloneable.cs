namespace Foundation.Common
{
    public interface ICloneable<out T>
    {
        T Clone();
    }
}
