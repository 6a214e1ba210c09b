using System.IO;
using System.Security;
using System.Windows.Markup;
using System.Xml;
using System.Xml.Serialization;

namespace ValnoRa.Base
{
    /// <summary>
    /// The Class XamlUtils.
    /// </summary>
    public static class XamlUtils
    {
        #region Public Methods and Operators

        /// <summary>
        /// Converts a object to string
        /// </summary>
        /// <param name="obj">The obj.</param>
        /// <returns>System.String.</returns>
        public static string ConvertObjectToString(this object obj)
        {
            if (obj != null)
            {
                // Returns XAML markup for obj; null in gives null out.
                return XamlWriter.Save(obj);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Converts the General from string to a specific type
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="str">The STR.</param>
        /// <returns>T.</returns>
        public static T ConvertStringToObject<T>(this string str) where T : class
        {
            if (!string.IsNullOrEmpty(str))
            {
                using (var stringReader = new StringReader(str))
                using (var reader = new XmlTextReader(stringReader))
                {
                    // DTDs are refused before the markup is parsed.
                    reader.DtdProcessing = DtdProcessing.Prohibit;
                    // The cast throws if the root element is not a T.
                    return (T)XamlReader.Load(reader);
                }
            }
            else
            {
                // Null or empty input gives null rather than an exception.
                return null;
            }
        }

        #endregion
    }
}
