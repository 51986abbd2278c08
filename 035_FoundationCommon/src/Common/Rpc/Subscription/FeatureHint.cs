using System.Runtime.Serialization;

namespace Foundation.Common.Rpc.Subscription
{
    /// <summary>
    /// Hints the backend gives the client about features, among them the experiments it runs.
    /// </summary>
    [DataContract]
    public sealed class FeatureHint
    {
        [DataMember(Name = "experiments")]
        public Experiment[] Experiments { get; set; }
    }

    /// <summary>
    /// An experiment: its key and its settings as a JSON text.
    /// </summary>
    [DataContract]
    public sealed class Experiment
    {
        [DataMember(Name = "key")]
        public string Key { get; set; }

        [DataMember(Name = "value")]
        public string Value { get; set; }
    }
}
