/*
 * Holds the "promotions" section with its required promotions_list. Default is one shared instance
 * whose list is empty.
 */
using System.Runtime.Serialization;

namespace Foundation.ServiceDiscovery.Promotions
{
	[DataContract(Name = "promotions", Namespace = "urn:sd")]
	public class PromotionsConfig
	{
		public static readonly PromotionsConfig Default = new PromotionsConfig { Promotions = new Promotion[0] };

		[DataMember(Name = "promotions_list", IsRequired = true)]
		public System.Collections.Generic.IReadOnlyCollection<Promotion> Promotions { get; private set; }
	}
}
