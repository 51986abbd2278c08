using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Foundation.Common.Data
{
    public static class PropertyBagExtensions
    {
        /// <summary>
        /// Writes the bag as a JSON object. The keys stay as they are; camelCase applies to the
        /// property names of the objects inside.
        /// </summary>
        public static string ToJson(this IEnumerable<KeyValuePair<string, object>> bag, bool camelCase)
        {
            var dictionary = new Dictionary<string, object>();
            foreach (var pair in bag)
            {
                dictionary[pair.Key] = pair.Value;
            }

            var settings = new JsonSerializerSettings();
            if (camelCase)
            {
                settings.ContractResolver = new DefaultContractResolver { NamingStrategy = new CamelCaseNamingStrategy() };
            }

            return JsonConvert.SerializeObject(dictionary, settings);
        }

        /// <summary>
        /// A new bag with the entries of both. For a key in both, the value of
        /// <paramref name="other"/> wins unless <paramref name="keepExisting"/> is set.
        /// </summary>
        public static IReadOnlyDictionary<string, object> Merge(this IReadOnlyDictionary<string, object> source,
            IReadOnlyDictionary<string, object> other, bool keepExisting)
        {
            var result = new Dictionary<string, object>();
            foreach (var pair in source)
            {
                result[pair.Key] = pair.Value;
            }

            foreach (var pair in other)
            {
                if (!keepExisting || !result.ContainsKey(pair.Key))
                {
                    result[pair.Key] = pair.Value;
                }
            }

            return result;
        }
    }
}
