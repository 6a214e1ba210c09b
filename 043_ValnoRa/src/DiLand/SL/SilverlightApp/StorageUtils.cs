using System.IO;
using System.Runtime.Serialization;
using System.Text;

namespace ValnoRa.DiLand.SL.SilverlightApp
{
    #region class StorageUtils

    /// <summary>
    /// Una classe utilizzata per effettuare alcune operazioni di serializzazione e deserializzazione.
    /// </summary>
    internal static class StorageUtils
    {
        /// <summary>
        /// Deserializza l'oggetto.
        /// </summary>
        /// <typeparam name="T">Il tipo del parametro.</typeparam>
        /// <param name="str">La stringa da deserializzare.</param>
        /// <returns>L'oggetto deserializzato.</returns>
        public static T DeserializeObject<T>(string str)
        {
            // DataContractSerializer reads XML, so str must be UTF-8 XML whose root type matches
            // T, as written by SerializeObject.
            var dataContractJsonSerializer = new DataContractSerializer(typeof(T));
            var bytes = Encoding.UTF8.GetBytes(str);

            using (var stream = new MemoryStream())
            {
                stream.Write(bytes, 0, bytes.Length);
                // Rewind after writing so ReadObject starts from the first byte.
                stream.Position = 0;
                return (T)dataContractJsonSerializer.ReadObject(stream);
            }
        }

        /// <summary>
        /// Serializza l'oggetto.
        /// </summary>
        /// <param name="obj">L'oggetto da serializzare.</param>
        /// <returns>L'oggetto serializzato.</returns>
        public static string SerializeObject(object obj)
        {
            // Uses the runtime type of obj, so a null obj throws here.
            var dataContractJsonSerializer = new DataContractSerializer(obj.GetType());

            using (var stream = new MemoryStream())
            {               
                dataContractJsonSerializer.WriteObject(stream, obj);

                var bytes = stream.ToArray();
                return System.Text.Encoding.UTF8.GetString(bytes, 0, bytes.Length);
            }
        }
    }

    #endregion
}
