using System;
using System.IO;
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
	}
}
