/*
 * Exposes the current update configuration through a value provider that callers read on demand.
 */
using Foundation.Annotations;
using Foundation.Common.Data;

namespace Foundation.Update.Configuration
{
    internal interface IUpdateConfigProvider
    {
        [NotNull]
        IValueProvider<UpdateConfig> CreateValueProvider();
    }
}
