// Stand-in for the missing string decryptor: it decodes nothing and gives the id as text.
namespace gBFBoloubIQnBE5tRM
{
    internal static class EkO4qBEbAkalxdyTIb
    {
        internal static string j1CcNmyPtn(int id)
        {
            return id.ToString();
        }
    }
}
