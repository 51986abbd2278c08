namespace Foundation.Composition
{
    /// <summary>
    /// A service that starts with the registry: the Compositor creates every registered one and
    /// calls Initialize when the registry is built.
    /// </summary>
    public interface IModuleScopeService
    {
        void Initialize();
    }
}
