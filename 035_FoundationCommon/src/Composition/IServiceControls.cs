namespace Foundation.Composition
{
    /// <summary>
    /// A service that the registry initializes right after creating it, before handing it out.
    /// </summary>
    public interface IServiceControls
    {
        void Initialize();
    }
}
