// Stand-in for the missing string decryptor: it decodes nothing and gives the id as text.
namespace Calmedor.Common.GUI.Helpers
{
    internal static class HiddenStrings
    {
        internal static string Get(int id)
        {
            return id.ToString();
        }
    }
}
