/*
 * Validates the update described by an UpdateInfo asynchronously, returning a task that completes
 * when validation finishes.
 */
using System.Threading.Tasks;
using Foundation.Annotations;
using Foundation.ServiceDiscovery.Update;
using JetBrains.Annotations;

namespace Foundation.Update.Validation
{
    internal interface IUpdateValidator
    {
        [NotNull]
        Task Validate([NotNull] UpdateInfo updateInfo);
    }
}
