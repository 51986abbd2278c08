using Foundation.Common.Data;
using Newtonsoft.Json.Linq;

namespace Foundation.Common.Debugging
{
    /// <summary>
    /// One JSON object of debug overrides. A missing section is an empty container, and a missing key
    /// reads as the default value.
    /// </summary>
    public class QuirkContainer
    {
        private readonly JObject _section;

        internal QuirkContainer(JObject section)
        {
            _section = section;
        }

        public QuirkContainer this[string sectionName] => new QuirkContainer(_section?[sectionName] as JObject);

        public IValueProvider<T> Get<T>(string key)
        {
            var token = _section?[key];

            return new QuirkValue<T>(token == null || token.Type == JTokenType.Null ? default : token.ToObject<T>());
        }

        private sealed class QuirkValue<T> : IValueProvider<T>
        {
            public QuirkValue(T value)
            {
                Value = value;
            }

            public T Value { get; }
        }
    }
}
