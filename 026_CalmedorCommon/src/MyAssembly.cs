using System.Reflection;

namespace Calmedor.Common
{
    /// <summary>
    /// Version facts of the running program, for reports.
    /// </summary>
    public static class MyAssembly
    {
        public static class CalmeDorInfo
        {
            /// <summary>
            /// The version of the program that runs (this library's when no entry assembly is known).
            /// </summary>
            public static string NewVersion =>
                (Assembly.GetEntryAssembly() ?? typeof(MyAssembly).Assembly).GetName().Version.ToString();
        }
    }
}
