/*
 * Serializable fault payload that pairs an operation name with a description of the problem.
 */
using System.Runtime.Serialization;

namespace Foundation.Rpc
{
    [DataContract]
    public class GenericOperationFault
    {
        [DataMember]
        public string Operation { get; set; }

        [DataMember]
        public string Problem { get; set; }

        public override string ToString()
        {
            // For Operation "Save" and Problem "timeout" this yields Save:"timeout"; null parts
            // concatenate as empty.
            return Operation + ":\"" + Problem + "\"";
        }
    }
}
