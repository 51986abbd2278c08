using System;
using System.Runtime.Serialization;

namespace Foundation.Common.Rpc.Subscription
{
    /// <summary>
    /// A plan the backend offers.
    /// </summary>
    [DataContract]
    public sealed class Product
    {
        [DataMember(Name = "id")]
        public string Id { get; set; }

        /// <summary>
        /// True for the opt-in trial plan.
        /// </summary>
        [DataMember(Name = "optin_trial")]
        public bool IsOptinTrial { get; set; }

        [DataMember(Name = "duration")]
        public ProductDuration Duration { get; set; } = new ProductDuration();

        [DataMember(Name = "price")]
        public ProductPrice Price { get; set; } = new ProductPrice();

        [DataMember(Name = "save_percent")]
        public string SavePercent { get; set; }

        /// <summary>
        /// The web page where the plan is bought.
        /// </summary>
        [DataMember(Name = "link_to_web")]
        public Uri LinkToWeb { get; set; }
    }

    [DataContract]
    public sealed class ProductDuration
    {
        [DataMember(Name = "months")]
        public int Months { get; set; }
    }

    /// <summary>
    /// Prices as the backend formats them for display.
    /// </summary>
    [DataContract]
    public sealed class ProductPrice
    {
        [DataMember(Name = "per_month")]
        public string PerMonth { get; set; }

        [DataMember(Name = "total")]
        public string Total { get; set; }
    }
}
