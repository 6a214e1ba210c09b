/*
 * Makes a deep copy by writing the object with DataContractSerializer into a memory stream,
 * rewinding it and reading a new instance back. A null source returns default.
 */
using System.Runtime.Serialization;
using System.IO;

namespace ValnoRa.Base
{
    public static class ObjectCloner
	{
		public static T Clone<T>(T source)
		{
            if (object.ReferenceEquals(source, null)) { return default(T); }
            DataContractSerializer deserializer=new DataContractSerializer(typeof(T)) ;
            using(MemoryStream m=new MemoryStream())
            {
                deserializer.WriteObject(m, source);
                m.Seek(0,SeekOrigin.Begin);
                return (T)deserializer.ReadObject(m);
            }
		}
	}
}
