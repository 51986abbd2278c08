/*
 * Converts objects to and from JSON with Newtonsoft.Json, and every file, string and byte variant
 * goes through SerializeToStream or DeserializeFromStream. Strings become UTF-8 bytes in a
 * MemoryStream, and the StreamWriter's default UTF-8 encoding lets SerializeToString decode its
 * bytes the same way. Both stream methods dispose the stream they are given through their writer
 * or reader, so callers cannot reuse it afterwards.
 */
using System;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Calmedor.Common
{
    public abstract class JsonHelper
    {
        /// <summary>
        /// Serialize object to file
        /// </summary>
        public static void SerializeToFile(object obj, string filePath)
        {
            if (obj == null)
                throw new ArgumentNullException("obj");

            if (filePath == null)
                throw new ArgumentNullException("filePath");

            // FileMode.Create overwrites an existing file, truncating it first.
            using (var stream = new FileStream(filePath, FileMode.Create))
                SerializeToStream(obj, stream);
        }

        /// <summary>
        /// Serialize object and put it to stream
        /// </summary>
        public static void SerializeToStream(object obj, Stream stream)
        {
            if (obj == null)
                throw new ArgumentNullException("obj");

            if (stream == null)
                throw new ArgumentNullException("stream");

            // Disposing the writer flushes the JSON and also closes the stream that was passed in.
            using (var writer = new StreamWriter(stream))
            {
                var serializer = new JsonSerializer();

                using (var jsonWriter = new JsonTextWriter(writer))
                    serializer.Serialize(jsonWriter, obj);
            }
        }

        public static T DeserializeFromFile<T>(string filePath, JsonConverterCollection converters = null)
        {
            if (filePath == null)
                throw new ArgumentNullException("filePath");

            // FileMode.Open throws when the file does not exist.
            using (var stream = new FileStream(filePath, FileMode.Open))
                return DeserializeFromStream<T>(stream, converters: converters);
        }

        /// <summary>
        /// Deserialize object from stream and close it after that
        /// </summary>
        public static T DeserializeFromStream<T>(Stream stream, bool closeAfter = false, JsonConverterCollection converters = null)
        {
            if (stream == null)
                throw new ArgumentNullException("stream");

            var serializer = new Newtonsoft.Json.JsonSerializer();

            // Converters are added in collection order, and with none given the serializer uses
            // only its defaults.
            if (converters != null)
                foreach (var converter in converters)
                    serializer.Converters.Add(converter);

            using (var reader = new StreamReader(stream))
            {
                TextReader textReader;

                // With closeAfter set, the whole text is read into memory and parsed from a
                // string; otherwise the JSON is read straight from the stream. Disposing the
                // reader closes the stream in both cases.
                if (closeAfter)
                    textReader = new StringReader(reader.ReadToEnd());
                else
                    textReader = reader;

                using (var jsonReader = new JsonTextReader(textReader))
                {
                    return serializer.Deserialize<T>(jsonReader);
                }
            }
        }

        public static T DeserializeFromString<T>(string str)
        {
            // A null str makes GetBytes throw ArgumentNullException.
            var data = Encoding.UTF8.GetBytes(str);
            var content = DeserializeFromBytes<T>(data);

            return content;
        }

        public static T DeserializeFromBytes<T>(byte[] data)
        {
            using (var stream = new MemoryStream(data))
                return DeserializeFromStream<T>(stream);
        }

        /// <summary>
        /// Serialize object to string
        /// </summary>
        public static string SerializeToString(object obj)
        {
            if (obj == null)
                throw new ArgumentNullException("obj");

            var data = SerializeToBytes(obj);
            // For an object whose Name is "a", the bytes hold {"Name":"a"} and decode back to that
            // same text.
            var str = Encoding.UTF8.GetString(data);

            return str;
        }

        /// <summary>
        /// Serialize object to bytes
        /// </summary>
        public static byte[] SerializeToBytes(object obj)
        {
            if (obj == null)
                throw new ArgumentNullException("obj");

            using (var stream = new MemoryStream())
            {
                SerializeToStream(obj, stream);
                // ToArray still works after SerializeToStream has closed the MemoryStream and
                // returns everything that was written.
                return stream.ToArray();
            }
        }
    }
}
