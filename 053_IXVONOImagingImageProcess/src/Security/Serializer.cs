/*
 * Wraps XmlSerializer to write objects to XML files, streams, byte arrays or strings, and to read
 * them back. All save overloads pass through the Stream overload of Save, and all load overloads
 * pass through the Stream overload of Load. Reading uses an XmlReader with DTD processing
 * prohibited and no resolver, so documents that contain a DTD are rejected and no external
 * resources are fetched.
 */
using System.IO;
using System.Text;
using System.Xml.Serialization;
using System.Xml;

namespace IXVONO.Imaging.ImageProcess.Security
{
    // http://developer.softbankmobile.co.jp/dp/tech_note/framework/index.php?pageID=08
    // http://codezine.jp/article/detail/4435?p=2

    internal static class Serializer
    {
        #region "Private Methods"
        private static XmlSerializer getSerializer<T>()
        {
            return new XmlSerializer(typeof(T));
        }
        #endregion

        #region "Public Serializer Methods"
        /* Save Methods */
        public static void Save<T>(T o, string fileName)
        {
            // FileMode.Create truncates an existing file, so the new XML fully replaces its old
            // contents.
            using (FileStream fs = File.Open(fileName, System.IO.FileMode.Create))
            {
                Save(o, fs);
            }
        }

        public static void Save<T>(T o, Stream stream)
        {
            XmlSerializer serializer = getSerializer<T>();
            serializer.Serialize(stream, o);
        }

        public static byte[] Save<T>(T o)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                Save(o, ms);

                // ToArray returns only the bytes written by the serialiser.
                return ms.ToArray();
            }
        }

        public static string Save<T>(T o, System.Text.Encoding encoding)
        {
            return encoding.GetString(Save(o));
        }

        /* Load Methods */

        public static T Load<T>(Stream stream)
        {
            // With DtdProcessing.Prohibit, a DOCTYPE in the input makes reading fail instead of
            // being processed.
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.DtdProcessing = DtdProcessing.Prohibit;
            settings.XmlResolver = null;
            using (XmlReader reader = XmlReader.Create(stream, settings))
            {
                // Deserialize reports malformed XML or a rejected DTD as an
                // InvalidOperationException.
                return (T)getSerializer<T>().Deserialize(reader);
            }
        }

        public static T Load<T>(FileInfo file)
        {
            // FileMode.Open throws if the file does not exist; the stream is closed once
            // deserialization ends.
            using (FileStream fs = file.Open(FileMode.Open))
            {
                return Load<T>(fs);
            }
        }

        public static T Load<T>(byte[] data)
        {
            using (MemoryStream ms = new MemoryStream(data))
            {
                return Load<T>(ms);
            }
        }

        /// <summary>
        /// The data is converted with UTF-8 before parsing.
        /// </summary>
        public static T Load<T>(string data)
        {
            return (Load<T>(System.Text.Encoding.UTF8.GetBytes(data)));
        }
        #endregion
    }
}
