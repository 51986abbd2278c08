// Stand-in for Squirrel.Windows: 002 imports the namespace and calls none of its members.
namespace Squirrel
{
    public class UpdateManager
    {
    }
}
