namespace GarraBex_Updater
{
    /// <summary>
    /// A view that shows the updater's progress and prompts
    /// </summary>
    public interface IUpdaterUI
    {
    }
}
