// Stand-in for Prism's NavigationParameters: ordered key/value pairs handed to the navigated view.
// A missing key reads as null.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace Prism.Regions
{
    public class NavigationParameters : IEnumerable<KeyValuePair<string, object>>
    {
        private readonly List<KeyValuePair<string, object>> _entries = new List<KeyValuePair<string, object>>();

        public object this[string key]
        {
            get
            {
                foreach (var entry in _entries)
                {
                    if (string.Equals(entry.Key, key, StringComparison.Ordinal))
                    {
                        return entry.Value;
                    }
                }

                return null;
            }
        }

        public void Add(string key, object value)
        {
            _entries.Add(new KeyValuePair<string, object>(key, value));
        }

        public bool ContainsKey(string key)
        {
            return _entries.Exists(entry => string.Equals(entry.Key, key, StringComparison.Ordinal));
        }

        /// <summary>
        /// True when the key is present; the value is converted to <typeparamref name="T"/> when it
        /// is not already one.
        /// </summary>
        public bool TryGetValue<T>(string key, out T value)
        {
            foreach (var entry in _entries)
            {
                if (!string.Equals(entry.Key, key, StringComparison.Ordinal))
                {
                    continue;
                }

                if (entry.Value == null)
                {
                    value = default;
                }
                else if (entry.Value is T typed)
                {
                    value = typed;
                }
                else
                {
                    value = (T)Convert.ChangeType(entry.Value, typeof(T), CultureInfo.InvariantCulture);
                }

                return true;
            }

            value = default;
            return false;
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
        {
            return _entries.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
