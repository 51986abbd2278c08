/*
 * Internal client configuration that adds a callback for discovered endpoint URIs and a factory
 * producing ClientMetadata.
 */
using Foundation.Common.Data;
using Foundation.UnifiedApi;
using System;
using System.Collections.Generic;

namespace Foundation.Backend.Elite
{
    interface IApiClientConfigurationInternal:
        IApiClientConfiguration
    {
        void OnEndpointsDiscovered(ICollection<Uri> endpoints);
        ClientMetadata CreateMetadata();
    }
}
