/*
 * Runs every registered toggle validator over the toggles of all catalogs during module
 * initialization. All failure details are joined into one exception message.
 */
using Foundation.Annotations;
using Foundation.Composition;
using Foundation.Extensions;
using Foundation.Sdk.Features.Toggling;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Foundation.Sdk.Features.Validation
{
    internal sealed class FeatureTogglesCatalogValidator : IModuleScopeService
    {
        private readonly IEnumerable<IFeatureToggleCatalog> _featureToggleCatalogs;
        private readonly IEnumerable<IFeatureToggleValidator> _validators;


        public FeatureTogglesCatalogValidator(IEnumerable<IFeatureToggleCatalog> featureToggleCatalogs, IEnumerable<IFeatureToggleValidator> validators)
        {
            _featureToggleCatalogs = featureToggleCatalogs;
            _validators = validators;
        }


        public void Initialize()
        {
            var stringBuilder = new StringBuilder();

            // Materializing once calls each catalog's GetFeatureToggles a single time. Every
            // validator then sees the same list instead of re-enumerating the catalogs.
            var toggles = _featureToggleCatalogs.SelectMany(catalog => catalog.GetFeatureToggles()).ToReadOnlyList();

            // Validators keep running after a failure, so one exception reports every problem at
            // once.
            foreach (var validator in _validators)
            {
                if (!validator.Validate(toggles, out var details))
                {
                    stringBuilder.AppendLine(details);
                }
            }

            // Throwing is the only failure signal. With no catalogs, no validators or all passing,
            // Initialize returns normally.
            if (stringBuilder.Length > 0)
            {
                throw new InvalidOperationException(stringBuilder.ToString());
            }
        }
    }
}
