using System;
using System.IO;
using Newtonsoft.Json.Linq;

namespace Foundation.Common.Debugging
{
    /// <summary>
    /// Debug overrides read once from "quirks.json" in the application directory. Without that file
    /// quirks are disabled and every lookup misses.
    /// </summary>
    public sealed class Quirks : QuirkContainer
    {
        private const string FileName = "quirks.json";

        private static readonly Lazy<Quirks> LazyInstance = new Lazy<Quirks>(Load);

        private Quirks(JObject root) : base(root)
        {
            IsEnabled = root != null;
        }

        public static Quirks Instance => LazyInstance.Value;

        public bool IsEnabled { get; }

        private static Quirks Load()
        {
            var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FileName);

            return new Quirks(File.Exists(path) ? JObject.Parse(File.ReadAllText(path)) : null);
        }
    }
}
