using System;
using System.IO;
using Newtonsoft.Json.Linq;

namespace Configuration
{
    /// <summary>
    /// Program-wide settings read from GlobalConfig.json beside the program. "current_path" and
    /// "conf_file" give the program folder and the settings file unless the file sets them.
    /// </summary>
    public static class GlobalConfig
    {
        private const string FileName = "GlobalConfig.json";

        private static string Folder => AppDomain.CurrentDomain.BaseDirectory;

        private static string FilePath => Path.Combine(Folder, FileName);

        /// <summary>
        /// The value under key as text, or null when it is not set.
        /// </summary>
        public static string Get(string key)
        {
            var token = Find(key);
            if (token != null)
                return token.Type == JTokenType.String ? (string)token : token.ToString();

            switch (key)
            {
                case "current_path": return Folder;
                case "conf_file": return FilePath;
                default: return null;
            }
        }

        /// <summary>
        /// The value under key as text, read from the given source: Default is GlobalConfig.json
        /// beside the program.
        /// </summary>
        public static string Get(string key, From from)
        {
            return Get(key);
        }

        /// <summary>
        /// The value under key converted to T (e.g. string[] for a list), or default(T) when it is not set.
        /// </summary>
        public static T Get<T>(string key)
        {
            var token = Find(key);
            return token == null ? default(T) : token.ToObject<T>();
        }

        // The file is read on each call, so a changed file is seen without a restart.
        private static JToken Find(string key)
        {
            if (key == null || !File.Exists(FilePath))
                return null;

            var token = JObject.Parse(File.ReadAllText(FilePath))[key];
            return token == null || token.Type == JTokenType.Null ? null : token;
        }
    }

    /// <summary>
    /// Where GlobalConfig reads a value from.
    /// </summary>
    public enum From
    {
        Default
    }
}
