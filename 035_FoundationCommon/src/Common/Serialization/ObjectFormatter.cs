using System;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using Newtonsoft.Json;
using Foundation.Annotations;

namespace Foundation.Common.Serialization
{
    public enum MarkupType
    {
        Json,
        Binary
    }

    /// <summary>
    /// Writes and reads objects: JSON through Json.NET (data-contract names are honoured), binary as
    /// the binary XML form of the data contract. Bad data gives <see cref="SerializationException"/>.
    /// </summary>
    public static class ObjectFormatter
    {
        public static string FormatToJson(object value)
        {
            return JsonConvert.SerializeObject(value);
        }

        public static void WriteObject(object value, MarkupType markupType, Stream stream)
        {
            Check.NotNull(value, nameof(value));
            Check.NotNull(stream, nameof(stream));

            if (markupType == MarkupType.Json)
            {
                var bytes = new UTF8Encoding(false).GetBytes(FormatToJson(value));
                stream.Write(bytes, 0, bytes.Length);
                return;
            }

            using (var writer = XmlDictionaryWriter.CreateBinaryWriter(stream, null, null, ownsStream: false))
            {
                new DataContractSerializer(value.GetType()).WriteObject(writer, value);
            }
        }

        public static T ReadObject<T>(Stream stream, MarkupType markupType)
        {
            Check.NotNull(stream, nameof(stream));

            try
            {
                if (markupType == MarkupType.Json)
                {
                    using (var reader = new StreamReader(stream, Encoding.UTF8, false, 4096, leaveOpen: true))
                    {
                        return JsonConvert.DeserializeObject<T>(reader.ReadToEnd());
                    }
                }

                using (var reader = XmlDictionaryReader.CreateBinaryReader(stream, XmlDictionaryReaderQuotas.Max))
                {
                    return (T) new DataContractSerializer(typeof(T)).ReadObject(reader);
                }
            }
            catch (XmlException exception)
            {
                throw new SerializationException(exception.Message, exception);
            }
            catch (JsonException exception)
            {
                throw new SerializationException(exception.Message, exception);
            }
        }
    }
}
