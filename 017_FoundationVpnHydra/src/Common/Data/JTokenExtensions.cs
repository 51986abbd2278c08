using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Foundation.Common.Data
{
    public static class JTokenExtensions
    {
        /// <summary>
        /// Every token below the given one (properties, values, objects and arrays), in document
        /// order, as a list taken before the caller changes any of them.
        /// </summary>
        public static IEnumerable<JToken> AllTokens(this JContainer container)
        {
            return new List<JToken>(container.Descendants());
        }
    }
}
