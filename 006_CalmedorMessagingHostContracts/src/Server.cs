/*
 * Server entries that serialize through both WCF data contracts and Json.NET under lowercase JSON
 * names, nesting child servers into a tree.
 */
namespace Calmedor.MessagingHost.Contracts
{
	using System.Collections.Generic;
	using System.Runtime.Serialization;
	using Newtonsoft.Json;

	[DataContract]
	public class Server
	{
		[JsonProperty("id")]
		[DataMember]
		public int Id { get; set; }

		[JsonProperty("displayName")]
		[DataMember]
		public string DisplayName { get; set; }

		[JsonProperty("flag")]
		[DataMember]
		public string Flag { get; set; }

		[JsonProperty("hostname")]
		[DataMember]
		public string HostName { get; set; }

		[JsonProperty("children")]
		[DataMember]
		public List<Server> Children { get; set; }

		public Server()
		{
			// A newly constructed server starts with an empty, not null, child list.
			Children = new List<Server>();
		}
	}
}
