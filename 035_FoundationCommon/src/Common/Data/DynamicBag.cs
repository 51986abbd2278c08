using System;
using System.Collections.Generic;

namespace Foundation.Common.Data
{
    /// <summary>
    /// Free-form named values, e.g. the details of an event; names compare ordinally.
    /// </summary>
    public sealed class DynamicBag : Dictionary<string, object>
    {
        public DynamicBag()
            : base(StringComparer.Ordinal)
        {
        }

        public void Add(KeyValuePair<string, object> item)
        {
            Add(item.Key, item.Value);
        }
    }
}
