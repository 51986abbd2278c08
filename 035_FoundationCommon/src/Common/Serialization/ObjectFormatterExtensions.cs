using System;
using System.Collections;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Foundation.Common.Serialization
{
    public static class ObjectFormatterExtensions
    {
        private static readonly JsonSerializerSettings ContractSettings = new JsonSerializerSettings
        {
            ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
            ObjectCreationHandling = ObjectCreationHandling.Replace
        };

        extension(ObjectFormatter)
        {
            /// <summary>
            /// True for a type read and written as a data contract: one marked [DataContract] or
            /// [CollectionDataContract], or a [Serializable] collection other than string.
            /// </summary>
            public static bool IsDataContract<T>()
            {
                var type = typeof(T);
                return type.IsDefined(typeof(DataContractAttribute), false)
                       || type.IsDefined(typeof(CollectionDataContractAttribute), false)
                       || (type.IsSerializable && typeof(IEnumerable).IsAssignableFrom(type) && type != typeof(string));
            }

            /// <summary>
            /// Reads an object from JSON text: data-contract names and members are honoured, each
            /// member read is set anew, and a missing required member or bad text gives
            /// <see cref="SerializationException"/>.
            /// </summary>
            public static T FromJson<T>(string json)
            {
                try
                {
                    return JsonConvert.DeserializeObject<T>(json, ContractSettings);
                }
                catch (JsonException exception)
                {
                    throw new SerializationException(exception.Message, exception);
                }
            }
        }
    }
}
