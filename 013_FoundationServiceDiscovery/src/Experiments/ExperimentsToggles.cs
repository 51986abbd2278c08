/*
 * A string-to-object map of experiment values whose keys use the default, case-sensitive comparer;
 * the protected constructor hands SerializationInfo to Dictionary so binary serialization can
 * rebuild instances.
 */
#region

using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

#endregion

namespace Foundation.ServiceDiscovery.Experiments
{
    [Serializable]
    public class ExperimentsToggles : Dictionary<string, object>
    {
        public ExperimentsToggles()
        {
        }

        protected ExperimentsToggles(SerializationInfo serializationInfo, StreamingContext streamingContext)
            : base(serializationInfo, streamingContext)
        {
        }
    }
}
