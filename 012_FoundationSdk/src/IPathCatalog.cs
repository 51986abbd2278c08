/*
 * Exposes two path strings, ApplicationCommonDataPath and WriteRootCommonDataPath.
 */
namespace Foundation.Sdk
{
    public interface IPathCatalog
    {
        string ApplicationCommonDataPath { get; }

        string WriteRootCommonDataPath { get; }
    }
}
