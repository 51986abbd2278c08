/*
 * WCF fault detail carrying one parameter name, declared as a fault by IConfiguration and
 * IPhonebook.
 */
using System.Runtime.Serialization;
using System.ServiceModel;

namespace ComLib {
	[DataContract]
	public class ArgumentFault{
		
		[DataMember]
		public string ParamName { get; set; }
		
		public ArgumentFault() {
		}

		public ArgumentFault(string parameter) {
			ParamName = parameter;
		}
	}
}
