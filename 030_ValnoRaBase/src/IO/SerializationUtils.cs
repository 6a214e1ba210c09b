/*
 * Converts objects to and from XML with XmlSerializer over strings, files and streams, and to a
 * string through DataContractSerializer. Every call builds a new serializer. Readers take the type
 * from the generic argument and writers from the object's runtime type, so a null object fails at
 * GetType.
 */
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace ValnoRa.Base.IO
{
    public static class SerializationUtils
    {
        public static T DeserializeFromString<T>(string str)
        {
            using (var reader = new StringReader(str))
            {
                var serializer = new XmlSerializer(typeof (T));

                return (T) serializer.Deserialize(reader);
            }
        }

        public static T DeserializeFromXmlFile<T>(string path)
        {
            using (var reader = new StreamReader(path))
            {
                var serializer = new XmlSerializer(typeof(T));

                return (T)serializer.Deserialize(reader);
            }
        }

        public static T DeserializeFromXmlStream<T>(Stream stream)
        {
            var serializer = new XmlSerializer(typeof (T));

            // Disposing the StreamReader also closes the caller's stream, so the stream cannot be
            // read again after this call.
            using (var reader = new StreamReader(stream))
            {
                return (T) serializer.Deserialize(reader);
            }
        }

        public static string SerializeToString(object obj)
        {
            var stringBuilder = new StringBuilder();
            var serializer = new XmlSerializer(obj.GetType());

            // A StringWriter reports UTF-16, so the XML declaration in the result names utf-16
            // encoding.
            using (var writer = new StringWriter(stringBuilder))
            {
                serializer.Serialize(writer, obj);
            }

            return stringBuilder.ToString();
        }

        public static string SerializeToStringUsingDataContract(object obj)
        {
            var stringBuilder = new StringBuilder();
            var serializer = new System.Runtime.Serialization.DataContractSerializer(obj.GetType());

            using (var writer = System.Xml.XmlWriter.Create(stringBuilder))
            {
                serializer.WriteObject(writer, obj);
            }

            // The XmlWriter buffers its output, so the builder is read only after the using block
            // has disposed and flushed the writer.
            return stringBuilder.ToString();
        }

        public static void SerializeToXmlFile(object obj, string path)
        {
            var serializer = new XmlSerializer(obj.GetType());

            // StreamWriter creates the file or overwrites an existing one, and writes UTF-8.
            using (var writer = new StreamWriter(path))
            {
                serializer.Serialize(writer, obj);
            }
        }
    }
}
