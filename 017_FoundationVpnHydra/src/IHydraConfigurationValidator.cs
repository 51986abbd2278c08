/*
 * Decides whether a service discovery Section is acceptable, returning true if so.
 */
using System;
using Foundation.ServiceDiscovery;
using JetBrains.Annotations;

namespace Foundation.Vpn.Hydra
{
	internal interface IHydraConfigurationValidator
	{
		Boolean ValidateSection([NotNull] Section section);
	}
}
