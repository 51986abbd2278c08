namespace GarraBex_Tasks
{
    /// <summary>
    /// A job run while the app starts
    /// </summary>
    public interface IOnionFruitTask
    {
    }
}
