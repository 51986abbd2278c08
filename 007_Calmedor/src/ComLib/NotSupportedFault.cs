/*
 * Empty WCF fault detail; its type alone signals an unsupported operation.
 */
using System.Runtime.Serialization;

namespace ComLib {
	[DataContract]
	public class NotSupportedFault {
	}
}
