namespace Foundation.Sdk.Features
{
    /// <summary>
    /// Marks a condition of a feature toggle; the resolver that accepts its type decides its value.
    /// </summary>
    public interface IFeatureCondition
    {
    }
}
