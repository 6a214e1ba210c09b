using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Serialization;

namespace ValnoRa.Common
{
	public sealed class SerializationHelper
	{
		private SerializationHelper()
		{
		}

		public static object DeserializeFromXmlFile(Type type, string path)
		{
			using (StreamReader reader = new StreamReader(path))
			{
				return new XmlSerializer(type).Deserialize(reader);
			}
		}

		public static void SerializeToXmlFile(object obj, string path)
		{
			CommonHelper.SerializeToXmlFile(obj, path);
		}

		public static byte[] SerializeToByteArray(object obj)
		{
			using (MemoryStream stream = new MemoryStream())
			{
				new BinaryFormatter().Serialize(stream, obj);
				return stream.ToArray();
			}
		}

		public static object DeserializeFromByteArray(byte[] bytes)
		{
			using (MemoryStream stream = new MemoryStream(bytes))
			{
				return new BinaryFormatter().Deserialize(stream);
			}
		}
	}
}
