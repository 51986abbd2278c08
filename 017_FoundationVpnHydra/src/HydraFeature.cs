/*
 * Declares a feature key named after its own field, HydraPreventIPLeak.
 */
using Foundation.Common;

namespace Foundation.Vpn.Hydra
{
	public static class HydraFeature
	{
		public static readonly FeatureKey HydraPreventIPLeak = (FeatureKey)nameof(HydraPreventIPLeak);
	}
}
