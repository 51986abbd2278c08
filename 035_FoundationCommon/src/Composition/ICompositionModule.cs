namespace Foundation.Composition
{
    /// <summary>
    /// A unit of registrations that the Compositor adds to a service registry.
    /// </summary>
    public interface ICompositionModule
    {
        void Register(ICompositionRegistrar registrar);
    }
}
