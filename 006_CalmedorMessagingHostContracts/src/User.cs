/*
 * User account details carried over WCF and read by Json.NET from snake_case JSON keys such as
 * expiry_date.
 */
namespace Calmedor.MessagingHost.Contracts
{
	using System.Runtime.Serialization;
	using Newtonsoft.Json;


	[DataContract]
	public class User
	{
		[JsonProperty("name")]
		[DataMember]
		public string Name { get; set; }

		/// <summary>
		/// The expiry stays a raw string and is never parsed into a date here.
		/// </summary>
		[JsonProperty("expiry_date")]
		[DataMember]
		public string ExpiryDate { get; set; }

		[JsonProperty("account_type")]
		[DataMember]
		public int AccountType { get; set; }

		[JsonProperty("upgrade_link")]
		[DataMember]
		public string UpgradeLink { get; set; }
	}
}
